/*
 * Turns a palette-search illuminant choice into an illuminant/observer and computes Lab from
 * stored reflectances under it. GetPaletteSearchIllumObserver reads an index from settings and
 * uses it to select from one of three static lists. Each string list holds its labels at the same
 * positions as the matching enum list. Both CalculateLab overloads read reflectances at the set's
 * native geometry, widen 16-point data, copy the values into doubles and convert through XYZ to
 * Lab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using ColorLibWrapper.ColorSpace;
using SoldaTix;
using Dalmelor.Housekeeping.ColorMatch;

using ColorMatchStrings = Dalmelor.Properties.Strings;

namespace Dalmelor.PaletteSearch
{
    public class PaletteSearchHelper : IPaletteSearchHelper
    {
        private readonly IColorMath _colorMath16;
        private readonly ColorLib _colorLib;
        private readonly ISettingsWrapper _settingsWrapper;

        public PaletteSearchHelper(IColorMath colorMath16, ColorLib colorLib, ISettingsWrapper settingsWrapper)
        {
            _colorMath16 = colorMath16;
            _colorLib = colorLib;
            _settingsWrapper = settingsWrapper;
        }

        /// <summary>
        /// Reads the target reflectances at their native geometry, so the caller does not choose a
        /// geometry.
        /// </summary>
        public Lab CalculateLab(IFormulaColorItem formulaColorItem, EPaletteSearchIllumiantSelection illuminantSelection)
        {
            var formulationInfo = formulaColorItem.FormulaFormulationInfo;
            var refls = formulationInfo.TargetReflectances.GetReflectances(formulationInfo.TargetReflectances.NativeGeometry);
            var eILluminant = GetPaletteSearchIllumObserver(illuminantSelection);

            if (refls.Length == 16)
            {
                // 16-point data is interpolated to 31 points so that XYZ is computed under the
                // same settings-based illuminant and observer as the Lab step that follows.
                refls = ReflectanceConversion.Interpolate16To32(refls);
            }
            // Copies each value into a new double array of the same length for ReflToXYZ; lengths
            // other than 16 pass through without interpolation.
            var doubles = new double[refls.Length];
            for (int i = 0; i < doubles.Length; i++)
            {
                doubles[i] = refls[i];
            }
            var xyz32 = _colorLib.ReflToXYZ(doubles, eILluminant);
            return _colorLib.XYZtoCIELab(xyz32, eILluminant);
        }

        /// <summary>
        /// Follows the same steps as the overload above, starting directly from a reflectance set.
        /// </summary>
        public Lab CalculateLab(ReflectanceSet reflectanceSet, EPaletteSearchIllumiantSelection illuminantSelection)
        {
            var refls = reflectanceSet.GetReflectances(reflectanceSet.NativeGeometry);
            var eILluminant = GetPaletteSearchIllumObserver(illuminantSelection);

            if (refls.Length == 16)
            {
                refls = ReflectanceConversion.Interpolate16To32(refls);
            }
            var doubles = new double[refls.Length];
            for (int i = 0; i < doubles.Length; i++)
            {
                doubles[i] = refls[i];
            }
            var xyz32 = _colorLib.ReflToXYZ(doubles, eILluminant);
            return _colorLib.XYZtoCIELab(xyz32, eILluminant);
        }

        /// <summary>
        /// The settings value is an index into the list for the chosen light. Example: daylight
        /// index 4 gives D65_2. A negative index, or one past the end such as 8, falls back to
        /// D65_10 for every light, fluorescent and incandescent included. Any other selection value
        /// throws.
        /// </summary>
        public EIllumObs GetPaletteSearchIllumObserver(EPaletteSearchIllumiantSelection illuminantSelection)
        {
            switch (illuminantSelection)
            {
                case EPaletteSearchIllumiantSelection.Daylight:
                    var iDaylightObserver = _settingsWrapper.PaletteSearchDaylightIlluminantObserver;
                    if (iDaylightObserver >= 0 && DaylightIlluminantObservers.Count > iDaylightObserver)
                    {
                        return DaylightIlluminantObservers[iDaylightObserver];
                    }
                    return EIllumObs.D65_10;

                case EPaletteSearchIllumiantSelection.Florescent:
                    var iFlorescentObserver = _settingsWrapper.PaletteSearchFlorescentIlluminantObserver;
                    if (iFlorescentObserver >= 0 && FlourescentIlluminantObservers.Count > iFlorescentObserver)
                    {
                        return FlourescentIlluminantObservers[iFlorescentObserver];
                    }
                    return EIllumObs.D65_10;

                case EPaletteSearchIllumiantSelection.Incadescent:
                    var iIncandescentObserver = _settingsWrapper.PaletteSearchIncandecentIlluminantObserver;
                    if (iIncandescentObserver >= 0 && IncandescentIlluminantObservers.Count > iIncandescentObserver)
                    {
                        return IncandescentIlluminantObservers[iIncandescentObserver];
                    }
                    return EIllumObs.D65_10;
                default:
                    throw new ApplicationException("This Illuminant is not supported for palette search");
            }
        }

        /// <summary>
        /// Kept in step with DaylightIlluminantObserverList: both have eight entries in the same
        /// order, so one index selects both an entry and its label.
        /// </summary>
        public static readonly List<EIllumObs> DaylightIlluminantObservers = new List<EIllumObs>()
        {
            EIllumObs.C2, EIllumObs.C10, EIllumObs.D50_2, EIllumObs.D50_10, EIllumObs.D65_2, EIllumObs.D65_10, EIllumObs.D75_2, EIllumObs.D75_10
        };
        public static readonly ObservableCollection<string> DaylightIlluminantObserverList = new ObservableCollection<string>
        {
            "C/2",  "C/10",  "D50/2",  "D50/10",  "D65/2",  "D65/10",  "D75/2",  "D75/10"
        };

        /// <summary>
        /// The two incandescent labels, matching IncandescentIlluminantObservers by position.
        /// </summary>
        public static readonly ObservableCollection<string> IncandescentIlluminantObserverList = new ObservableCollection<string>
        {
            "A/2",  "A/10"
        };
        public static readonly List<EIllumObs> IncandescentIlluminantObservers = new List<EIllumObs>()
        {
            EIllumObs.A2, EIllumObs.A10
        };

        /// <summary>
        /// The eight fluorescent labels, matching FlourescentIlluminantObservers by position.
        /// </summary>
        public static readonly ObservableCollection<string> FlourescentIlluminantObserverList = new ObservableCollection<string>
        {
            "F2/2",  "F2/10",  "F7/2",  "F7/10",  "F11/2",  "F11/10",  "F12/2",  "F12/10"
        };
        public static readonly List<EIllumObs> FlourescentIlluminantObservers = new List<EIllumObs>()
        {
            EIllumObs.F2_2, EIllumObs.F2_10, EIllumObs.F7_2, EIllumObs.F7_10, EIllumObs.F11_2, EIllumObs.F11_10, EIllumObs.F12_2, EIllumObs.F12_10
        };

    }

}
