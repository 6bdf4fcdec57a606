namespace Dalmelor.Dispensers
{
    /// <summary>
    /// The per-canister record that <see cref="CanisterSettingsItem"/> implements; callers use the class itself.
    /// </summary>
    public interface ICanisterSettingsItem
    {
    }
}
