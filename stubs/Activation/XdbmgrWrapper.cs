// Stand-in for the licence library's wrapper of the native Xdbmgr licence calls: the product
// versions used in registration and AUI numbers. The native calls themselves are the stand-in
// Xdbmgr.c beside this file, which refuses every licence key and issues no registration code.
namespace Activation
{
    public class XdbmgrWrapper
    {
        public const int WombatProductVersion = 5;
        public const int WombatLabProductVersion = 5;
        public const int WombatAUIProductVersion = 5;
        public const int WombatLabAUIProductVersion = 5;
    }
}
