// Stand-in for SMO's Microsoft.SqlServer.SqlEnum under Mono: the recovery model the project sets on databases,
// with the values of sys.databases.recovery_model.
namespace Microsoft.SqlServer.Management.Smo
{
    public enum RecoveryModel
    {
        Full = 1,
        BulkLogged = 2,
        Simple = 3
    }
}
