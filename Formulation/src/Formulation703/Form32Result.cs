/*
 * Holds the header values of one formulation run and the formulas it produced. The constructor
 * sets every header value, and the property setters are private, so they do not change after
 * construction. Formulas starts as an empty list that AddFormulaResult appends to.
 */
using System;
using System.Collections.Generic;
using ColorLibWrapper.ColorSpace;
using SoldaTix.Formulation;

namespace Formulation.Formulation703{
    /// <summary>
    /// A parsing routine creates this with the header values, then calls AddFormulaResult once per
    /// formula in file order, so list position follows formula number.
    /// </summary>
    public class Form32Result : IForm32Result{
        public Form32Result(EFormulationType type, string colorantFileName, string baseName, int baseNumber, EFormulationBaseType baseType, bool whiteTopOff,
            bool coloredTopOff, EFormulationSortMethod sortMethod, double effectiveShotSize, EMelbezaIlluminant illuminant, DateTime datetime, Lab desiredLab){
            Type = type;
            XCFileName = colorantFileName;
            BaseName = baseName;
            BaseNumber = baseNumber;
            BaseType = baseType;
            WhiteTopOff = whiteTopOff;
            ColoredTopOff = coloredTopOff;
            SortationMethod = sortMethod;
            EffectiveShotSize = effectiveShotSize;
            PrimaryIlluminant = illuminant;
            DateTime = datetime;
            DesiredLab = desiredLab;
            
            // Starting with an empty list lets AddFormulaResult append without a null check. A
            // result with no formulas has an empty list, not null.
            Formulas = new List<IForm32FormulaResult>();
        }

        public EFormulationType Type { get; private set; }
        public string XCFileName { get; private set; }
        public string BaseName { get; private set; }
        public int BaseNumber { get; private set; }
        public EFormulationBaseType BaseType { get; private set; }
        public bool WhiteTopOff { get; private set; }
        public bool ColoredTopOff { get; private set; }
        public EFormulationSortMethod SortationMethod { get; private set; }
        public double EffectiveShotSize { get; private set; }
        public EMelbezaIlluminant PrimaryIlluminant { get; private set; }
        public DateTime DateTime { get; private set; }
        public Lab DesiredLab { get; private set; }
        public IList<IForm32FormulaResult> Formulas { get; private set; }

        /// <summary>
        /// Appends in call order with no check for null or duplicate entries.
        /// </summary>
        public void AddFormulaResult(IForm32FormulaResult result){
            Formulas.Add(result);
        }
    }
}
