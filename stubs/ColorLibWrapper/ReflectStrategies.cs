// Stand-in for the outside ColorLibWrapper colour library (namespace ColorLibWrapper.ReflectStrategies): the project
// imports this namespace but uses nothing from it, so it only holds a placeholder that makes the namespace exist.
namespace ColorLibWrapper.ReflectStrategies
{
    internal static class NamespacePlaceholder
    {
    }
}
