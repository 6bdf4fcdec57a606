// Stand-in for WPF's types under Mono (which has no PresentationFramework): no Application object ever runs
// here; ResourceAssembly is the program's own assembly, as in WPF, where FlyinMenusModel looks for the
// language folders beside the program. A host with no entry assembly (the test runner) sets it, as WPF allows.
using System.Reflection;

namespace System.Windows
{
    public class Application
    {
        public static Assembly ResourceAssembly { get; set; } = Assembly.GetEntryAssembly();
    }
}
