using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Dalmelor;
using Dalmelor.FormulaResults;
using Dalmelor.LookupColor;
using Dalmelor.MeasureColor;
using Dalmelor.Measurement;
using Dalmelor.PaletteSearch;
using SoldaTix;
using DalmelorSettings = Dalmelor.Properties.Settings;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// The novice screens' models built from the fixture's services as ApplicationLoader's
    /// Initialize*MVVM builds them (their view models cannot run under Mono), and the shop's
    /// colour-collection setup, set in memory and put back when the test ends.
    /// </summary>
    internal sealed class NoviceScreens : IDisposable
    {
        private readonly Dictionary<string, object> _savedSettings = new Dictionary<string, object>();
        private readonly WombatApplicationGraph _wombat;

        /// <summary>The formula book and its fandeck enabled in colour-collection setup, the book as a paint line.</summary>
        public NoviceScreens(DalmelorFixture fixture)
        {
            _wombat = fixture.Wombat;
            Set("ENABLED_COLOR_COLLECTION_COLORS", new StringCollection
            {
                fixture.FormulaBook.Part + "\n" + fixture.FormulaBook.Name, fixture.Fandeck.Part + "\n" + fixture.Fandeck.Name
            });
            Set("ENABLED_PAINT_LINES", new StringCollection { fixture.FormulaBook.Part });
            FormulaResults = new FormulaResultsModel(_wombat.FormulatorFactory, _wombat.SettingsWrapper, _wombat.PaintLineFactory, _wombat.DriverManager, _wombat.FormulaCostCalc);
        }

        /// <summary>The formula results every novice screen shares.</summary>
        public FormulaResultsModel FormulaResults { get; }

        /// <summary>A setting as Housekeeping sets it (in memory; the fixture never saves settings).</summary>
        public void Set(string name, object value)
        {
            if (!_savedSettings.ContainsKey(name))
            {
                _savedSettings[name] = DalmelorSettings.Default[name];
            }
            DalmelorSettings.Default[name] = value;
        }

        public void Dispose()
        {
            foreach (var setting in _savedSettings)
            {
                DalmelorSettings.Default[setting.Key] = setting.Value;
            }
        }

        private LookupColorModelHelper NewHelper(IFormulateOptionsModelConstants constants) =>
            new LookupColorModelHelper(_wombat.DaoFactory, _wombat.PaintLineFactory, _wombat.Linker, _wombat.FormulatorFactory, _wombat.SettingsWrapper, constants);

        public LookupColorModel NewLookupColor() =>
            new LookupColorModel(_wombat.DaoFactory, _wombat.ColorCollectionFactory, NewHelper(new FandeckLookupModelConstants()), _wombat.SettingsWrapper, FormulaResults, _wombat.PaintLineFactory);

        public MeasureColorModel NewMeasureColor() =>
            new MeasureColorModel(NewHelper(new FandeckLookupModelConstants()), _wombat.ColorLib, _wombat.SettingsWrapper, FormulaResults);

        public PaletteSearchModel NewPaletteSearch() =>
            new PaletteSearchModel(_wombat.DaoFactory, _wombat.ColorCollectionFactory, _wombat.Linker, _wombat.ColorLib, new PaletteSearchHelper(_wombat.ColorMath, _wombat.ColorLib, _wombat.SettingsWrapper),
                new PaletteSearchLookupFormulaModelHelper(_wombat.DaoFactory.CreateFormulaBookDao()), NewHelper(new FandeckLookupModelConstants()), FormulaResults, _wombat.SettingsWrapper,
                new ReflectanceSetFactory(), new PaletteFormulationHelper(NewHelper(new PaletteSearchModelConstants()), _wombat.DaoFactory.CreateGalsaRio(true), _wombat.PaintLineFactory, _wombat.Linker, _wombat.SettingsWrapper));

        /// <summary>The measurement panel's model of a screen, joined to the screen's model as the loader joins it.</summary>
        public MeasurementModel NewMeasurement(MeasurementDelegate onMeasurementCompleted)
        {
            var measurement = new MeasurementModel(_wombat.SpotSizeModel, _wombat.SettingsWrapper, _wombat.DriverManager, _wombat.MeasurementConditionsValidator);
            measurement.MeasurementCompleted += onMeasurementCompleted;
            return measurement;
        }

        /// <summary>The formula the user picks first in the formula results: "can, base: colorant major/minor, ...".</summary>
        public string PickFirstFormula()
        {
            FormulaResults.SelectGeneratedFormulaItem(FormulaResults.GetGeneratedFormulas(false).First());
            var formula = FormulaResults.SelectedFormulaColorItem;
            return $"{formula.CanSize}, {formula.BaseDisplayName}: " + string.Join(", ", formula.PigmentQuantityList.Select(p => $"{p.PigmentName} {p.MajorAmount}/{p.MinorAmount}"));
        }
    }
}
