/*
 * Declares one parameterless Update, so any inputs must already be held by the implementing
 * object.
 */
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.Linking;
using SoldaTix.Utility;


namespace GalsaRio
{
    public interface IFormulaBookToFandeckRGB
    {
        void Update();
    }
}
