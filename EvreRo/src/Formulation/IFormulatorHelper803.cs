using System.Collections.Generic;
using System.Xml.Linq;
using SoldaTix.Formulation;
using SoldaTix.Paint;

namespace EvreRo.Formulation
{
    /// <summary>
    /// Adds new 803 structure methods to formulator helper.
    /// </summary>
    public interface IFormulatorHelper803
    {
        /// <summary>
        /// Creates the base element.
        /// </summary>
        /// <param name="baseSelection">The selected base information.</param>
        /// <param name="availableBases">All bases that are available to dispense on the machine that matches the four GCodes.</param>
        /// <returns></returns>
        XElement CreateBaseElement(IBaseSelection baseSelection, IEnumerable<IBase> availableBases);
    }
}
