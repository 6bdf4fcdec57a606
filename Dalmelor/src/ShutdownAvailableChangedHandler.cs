/*
 * Parameterless void callback signature for changes in whether shutdown is available.
 */
namespace Dalmelor
{
public delegate void ShutdownAvailableChangedHandler();
}
