using System;
using System.Drawing;
using SoldaTix;
using Color = System.Drawing.Color;

namespace Dalmelor.CustomerFiles
{
    /// <summary>
    /// Holds an IRematchConsumer object for runtime injection via dependency injection.
    /// </summary>
    public class RematchConsumerContainer
    {
        /// <summary>
        /// Sets an IRematchConsumer object.
        /// </summary>
        public void SetRematchConsumer(IRematchConsumer rematchConsumer)
        {
            // Passing null here is accepted, but it leaves the container uninitialized, and the
            // next load will throw.
            this._rematchConsumer = rematchConsumer;
        }

        /// <summary>
        /// Loads a rematch as a measurement by calling the IRematchConsumer.LoadRematch method
        /// on the injected object.
        /// </summary>
        public virtual void LoadRematchAsMeasurement(ReflectanceSet reflectanceSet,
            Color colorSwatch, IFormulaColorItem selectedFormulaColorItem)
        {
            // Throws ApplicationException when SetRematchConsumer was never called, so the failure
            // names its cause instead of surfacing as a NullReferenceException.
            VerifyInitialization();
            _rematchConsumer.LoadRematch(reflectanceSet, colorSwatch, selectedFormulaColorItem);
        }

        private void VerifyInitialization()
        {
            if (_rematchConsumer == null)
            {
                throw new ApplicationException("This object was not initialized correctly.  " +
                    "You must call SetRematchConsumer() before calling this method.");
            }
        }

        private IRematchConsumer _rematchConsumer;
    }
}
