/*
 * Backs manual formula entry in expert mode with the available pigments, the entered pigment
 * quantities, the colorant set chosen per paint line and title strings for display.
 * SelectedColorantSetChanged tells listeners when the set changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ColorLibWrapper.ColorSpace;
using Dalmelor.Dispensers;
using Dalmelor.Housekeeping;
using Dalmelor.Housekeeping.Dispenser;
using Dalmelor.Navigation;
using SoldaTix;
using GalsaRio;
using SoldaTix.MVVM;

namespace Dalmelor.Expert.ManualEntry
{
    public interface IExpertEditColorantsModel
    {
        event Action SelectedColorantSetChanged;

        SmartObservableCollection<DisplayPigment> AvailablePigments { get; }

        IDelimiters Delimiters { get; }

        ObservableCollection<IPigmentQuantity> PigmentQuantityList { get; }
        void UpdatePigmentQuantityList(List<IPigmentQuantity> pigmentQuantities);

        IEnumerable<IColorantSet> LoadColorantSets();
        IColorantSet SelectedColorantSet { get; set; }

        /// <summary>
        /// Picks the colorant set for a database from the given candidates, and
        /// IsSelectedColorantSetForDatabase checks the current set against a database.
        /// </summary>
        IColorantSet GetSelectedColorantSetForDatabase(IDatabase database, IList<IColorantSet> colorantSets);
        bool IsSelectedColorantSetForDatabase(IDatabase database);

        IDatabase SelectedPaintLine { get; set; }

        /// <summary>
        /// There are four title levels, and each one except the major title has an IsDefined flag.
        /// </summary>
        string MajorTitle { get; }
        string MinorTitle { get; }
        string SubMinorTitle { get; }
        string SubSubMinorTitle { get; }

        bool IsSubMinorDefined { get; }
        bool IsSubSubMinorDefined { get; }
        bool IsMinorDefined { get; }

        void Reset();
    }
}
