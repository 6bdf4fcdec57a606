namespace EvreRo.Formulation
{
    /// <summary>
    /// Delegate to create Formulations.
    /// 
    /// Here to break legacy coupling.
    /// </summary>
    public delegate FORMULATIONLib.IMR_Formulation CreateFormulationDelegate();
}
