// Stand-in for SMO's Microsoft.SqlServer.Smo under Mono (see ../Smo.targets): the enums the project passes, with
// SMO's values (only the members it uses), and the exception SMO wraps a failed operation in.
using System;

namespace Microsoft.SqlServer.Management.Smo
{
    public enum AttachOptions
    {
        None = 0,
        RebuildLog = 4
    }

    public enum DeviceType
    {
        File = 2
    }

    public enum RepairType
    {
        None = 0,
        AllowDataLoss = 3
    }

    public enum ShrinkMethod
    {
        Default = 0
    }

    /// <summary>An operation on the server failed; the SqlException is the inner exception.</summary>
    [Serializable]
    public sealed class FailedOperationException : Exception
    {
        public FailedOperationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>Runs the operation; its failure becomes "{operation} failed for {what}.".</summary>
        internal static void Run(string operation, string what, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e) when (!(e is FailedOperationException))
            {
                throw new FailedOperationException(string.Format("{0} failed for {1}.", operation, what), e);
            }
        }
    }
}
