// Stand-in for WPF's types under Mono (which has no PresentationFramework): no Application object ever runs
// here; ResourceAssembly is the program's own assembly, as in WPF, where FlyinMenusModel looks for the
// language folders beside the program.
using System.Reflection;

namespace System.Windows
{
    public class Application
    {
        public static Assembly ResourceAssembly { get; } = Assembly.GetEntryAssembly();
    }
}
