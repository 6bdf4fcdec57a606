namespace Dalmelor
{
    /// <summary>
    /// The main window, the one window that holds every screen.
    /// </summary>
    public interface IMainWindow
    {
    }
}
