/*
 * Factory delegate that returns an ISettingsWrapper when invoked.
 */
namespace Dalmelor
{
public delegate ISettingsWrapper CreateSettingsWrapperHandler();
}
