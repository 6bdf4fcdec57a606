/*
 * Supplies the colorant editing screen with colorant sets, unit column titles and the current
 * pigment quantities. Delimiters come from the selected paint line when one is set; otherwise they
 * come from the first sorted paint line whose colorant set name matches the selected colorant set.
 * Every title and "is defined" flag reads through Delimiters and falls back to an empty string or
 * false when no delimiters are found. Assigning a different colorant set instance raises
 * SelectedColorantSetChanged, which listeners use to rebuild their rows. PigmentQuantityList is
 * created once in the constructor and afterwards only cleared and refilled, so bindings to it stay
 * attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;

using GalsaRio;
using GalsaRio.CustomerFiles;

using Dalmelor.Housekeeping.Dispenser;

namespace Dalmelor.Expert.ManualEntry
{
    public class ExpertEditColorantsModel : IExpertEditColorantsModel
    {
        private readonly IColorantSets _colorantSets;
        private readonly IGalsaRio _galsaRio;
        private readonly IPaintLineFactory _paintLineFactory;

        private IColorantSet _selectedColorantSet;

        public ExpertEditColorantsModel( IColorantSets colorantSets, IGalsaRio galsaRio, IPaintLineFactory paintLineFactory )
        {
            _colorantSets = colorantSets;
            _galsaRio = galsaRio;
            _paintLineFactory = paintLineFactory;
            PigmentQuantityList = new ObservableCollection<IPigmentQuantity>();
        }

        public event Action SelectedColorantSetChanged;

        public void Reset()
        {
            PigmentQuantityList.Clear();
        }

        public IEnumerable<IColorantSet> LoadColorantSets()
        {
            return _colorantSets.LoadColorantSets();
        }

        public IColorantSet SelectedColorantSet
        {
            get { return _selectedColorantSet; }
            set 
            {
                // The check is by reference, so assigning the same instance again does nothing,
                // while a distinct set with equal contents still raises the event.
                if( ReferenceEquals( _selectedColorantSet, value ) )
                {
                    return;
                }

                _selectedColorantSet = value;
                ActionHelper.FireAction( SelectedColorantSetChanged );
            }
        }

        public IDatabase SelectedPaintLine { get; set; }

        private bool HasDelimiters()
        {
            // Each call evaluates the Delimiters getter, which may run the paint line query, so
            // each title getter below resolves delimiters twice.
            return null != Delimiters;
        }

        public String MajorTitle
        {
            get { return HasDelimiters() ? Delimiters.MajorTitle : ""; }
        }

        public String MinorTitle
        {
            get { return HasDelimiters() ? Delimiters.MinorTitle : ""; }
        }

        public String SubMinorTitle
        {
            get { return HasDelimiters() ? Delimiters.SubMinorTitle : ""; }
        }

        public String SubSubMinorTitle
        {
            get { return HasDelimiters() ? Delimiters.SubSubMinorTitle : ""; }
        }

        public Boolean IsSubMinorDefined
        {
            get { return HasDelimiters() && Delimiters.IsSubMinorDefined; }
        }

        public Boolean IsSubSubMinorDefined
        {
            get { return HasDelimiters() && Delimiters.IsSubSubMinorDefined; }
        }

        public Boolean IsMinorDefined
        {
            get { return HasDelimiters() && Delimiters.IsMinorDefined; }
        }

        public SmartObservableCollection<DisplayPigment> AvailablePigments 
        { 
            get 
            { 
                // A new collection is built on every read, so callers get a snapshot.
                // SelectedColorantSet must be set before this is read.
                var availablePigments = new SmartObservableCollection<DisplayPigment>();
                availablePigments.AddRange( SelectedColorantSet.ColorantList );
                return availablePigments;
            } 
        }

        public IDelimiters Delimiters
        {
            get
            {
                // A selected paint line takes priority over the colorant set; with neither set,
                // every title is empty and every flag false.
                if( null != SelectedPaintLine )
                {
                    return _galsaRio.GetDelimiters( SelectedPaintLine );
                }
                else if( null != SelectedColorantSet )
                {
                    return GetDelimitersForColorantSet( SelectedColorantSet );
                }

                return null;
            }
        }

        public ObservableCollection<IPigmentQuantity> PigmentQuantityList { get; private set; }

        public void UpdatePigmentQuantityList( List<IPigmentQuantity> pigmentQuantities )
        {
            // The same collection instance is cleared and refilled rather than replaced, so views
            // bound to it see the change.
            PigmentQuantityList.Clear();
            foreach( var pigmentQuantity in pigmentQuantities )
            {
                PigmentQuantityList.Add( pigmentQuantity );
            }
        }

        public IColorantSet GetSelectedColorantSetForDatabase( IDatabase database, IList<IColorantSet> colorantSets )
        {
            // An empty ColorantSetName falls back to the name derived from the database.
            // String.Equals is ordinal and case-sensitive, and null is returned when no set
            // matches.
            var expectedColorantSetName = database.ColorantSetName.IsEmpty() ? ColorantSets.CreateColorantSetNameFromDatabase( database ) : database.ColorantSetName;
            return colorantSets.FirstOrDefault( colorantSet => colorantSet.Name.Equals( expectedColorantSetName ) );
        }

        private IDelimiters GetDelimitersForColorantSet( IColorantSet selectedColorantSet )
        {
            // The order of GetSortedPaintLines decides which match wins when several paint lines
            // use the set; null is returned when none does.
            return _paintLineFactory.GetSortedPaintLines().Where( paintLine => IsColorantSetForDatabase( paintLine, selectedColorantSet.Name ) )
                                                          .Select( paintLine => _galsaRio.GetDelimiters( paintLine ) ).FirstOrDefault();
        }

        private static Boolean IsColorantSetForDatabase( IDatabase database, String colorantSetName )
        {
            // A database matches either by its explicit colorant set name or by the name derived
            // from the database itself.
            return database.ColorantSetName.Equals( colorantSetName ) ||
                   colorantSetName.Equals( ColorantSets.CreateColorantSetNameFromDatabase( database ) );
        }

        public Boolean IsSelectedColorantSetForDatabase( IDatabase database )
        {
            // SelectedColorantSet must be set before this is called.
            return IsColorantSetForDatabase( database, SelectedColorantSet.Name );
        }
    }
}
