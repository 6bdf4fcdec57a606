/*
 * Describes a full formulation run: its type, XC file name, base identity and type, top-off flags,
 * sort method, effective shot size, primary illuminant, timestamp and desired Lab. The candidate
 * formulas are listed as IForm32FormulaResult.
 */
using System;
using System.Collections.Generic;
using ColorLibWrapper.ColorSpace;
using SoldaTix.Formulation;

namespace Formulation.Formulation703
{
    public interface IForm32Result
    {
        EFormulationType Type { get; }
        string XCFileName { get; }
        string BaseName { get; }
        int BaseNumber { get; }
        EFormulationBaseType BaseType { get; }
        bool WhiteTopOff { get; }
        bool ColoredTopOff { get; }
        EFormulationSortMethod SortationMethod { get; }
        double EffectiveShotSize { get; }
        EMelbezaIlluminant PrimaryIlluminant { get; }
        DateTime DateTime { get; }
        Lab DesiredLab { get; }
        IList<IForm32FormulaResult> Formulas { get; }
    }
}
