/*
 * Parameterless entry point that starts color harmony; no source color is passed in.
 */
namespace Dalmelor.ColorHarmony
{
public interface IColorHarmonyLauncherWithGetSource
    {
    void LaunchColorHarmony();
    }
}
