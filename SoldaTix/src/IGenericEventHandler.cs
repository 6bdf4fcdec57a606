/*
 * Delegate types for callbacks taking nothing, one typed argument, or a string, bool or int.
 */
namespace SoldaTix.Utility
{
    public delegate void GenericEventWithArgumentHandler<T>(T eventArg);

    public delegate void GenericEventHandler();

    public delegate void GenericEventWithStringHandler(string s);
    public delegate void GenericEventWithBoolHandler(bool b);
    public delegate void GenericEventWithIntHandler(int i);
}
