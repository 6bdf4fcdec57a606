namespace EvreRo.Tinters
{
    /// <summary>
    /// Creates new IDEXControllerWrapper objects.
    /// </summary>
    /// <returns></returns>
    public delegate IIdexControllerWrapper CreateIdexControllerWrapperHandler();
}
