using Xunit;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// A test through the screens that ApplicationLoader.BuildScreens builds: their view models
    /// handle the models' events through WPF's Dispatcher.Invoke(Action), which Mono's WindowsBase
    /// lacks, so under Mono it is skipped (it runs on Windows).
    /// </summary>
    public sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            if (DalmelorFixture.IsMono)
            {
                Skip = "Needs WPF's Dispatcher.Invoke(Action), which Mono's WindowsBase lacks";
            }
        }
    }
}
