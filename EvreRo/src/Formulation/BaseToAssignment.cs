/*
 * Keeps three strings fixed at construction: a base value, an assignment value and a colorant file
 * string. Alongside them it keeps a pigment-name list and a formulation result, which callers can
 * replace later through the setters. Clone makes a shallow copy, so a clone and its original share
 * the same pigment list and result object.
 */
using System;
using System.Collections.Generic;
using SoldaTix.Formulation;

namespace EvreRo.Formulation
{
    internal class BaseToAssignment : ICloneable
    {
        #region CTOR

        public BaseToAssignment(string baseValue, string assignmentValue, string colorantFileStr)
        {
            _baseValue = baseValue;
            _assignmentValue = assignmentValue;
            _colorantFileStr = colorantFileStr;
            // Pigment names start as an empty list, so GetPigmentNames returns a usable list until
            // SetPigmentNames replaces it.
            _pigmentNames = new List<string>();
        }

        #endregion

        public string GetBaseValue()
        {
            return _baseValue;
        }

        public string GetAssignmentValue()
        {
            return _assignmentValue;
        }

        public string GetColorantFileStr()
        {
            return _colorantFileStr;
        }

        public void SetPigmentNames(List<string> pigmentNames)
        {
            // Stores the caller's list reference itself, so later changes the caller makes to that
            // list are visible here.
            _pigmentNames = pigmentNames;
        }

        public List<string> GetPigmentNames()
        {
            return _pigmentNames;
        }

        public void SetFormulationResult(FormulationResult formulationResult)
        {
            _formulationResult = formulationResult;
        }

        public FormulationResult GetFormulationResult()
        {
            return _formulationResult;
        }

        #region ICloneable Members
        public object Clone()
        {
            // MemberwiseClone copies field references only, so adding a pigment name through a
            // clone also changes the original's list.
            return MemberwiseClone();
        }
        #endregion

        private string _baseValue = null;
        private string _assignmentValue = null;
        private string _colorantFileStr = null;
        private List<string> _pigmentNames = null;
        private FormulationResult _formulationResult = null;
    }
}
