namespace EvreRo.Tinters
{
    /// <summary>
    /// Event delegate for creating new IDispesner2Wrapper
    /// objects.
    /// </summary>
    public delegate IDispenser2Wrapper CreateDispenser2WrapperHandler();
}
