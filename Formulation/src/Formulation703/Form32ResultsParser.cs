/*
 * Turns a results.ini file in a given directory into a Form32Result. ParseResults reads the header
 * from the Info section, then reads one "Formula n" section for each formula, with n running from
 * 1 to the formula count. Inside each formula section it reads numbered pigment keys from 1 to the
 * pigment count. Every helper reads through _iniReader, which ParseResults replaces on each call,
 * so the helpers only work during a ParseResults call. Missing Type, Base type, Primary
 * illuminate, Date, Time or L/a/b values throw, and so do unrecognised enum texts.
 */
using System;
using System.Globalization;
using ColorLibWrapper.ColorSpace;
using SoldaTix;
using SoldaTix.Formulation;
using SoldaTix.Utility;
using Math = System.Math;

namespace Formulation.Formulation703{
    public class Form32ResultsParser : IForm32ResultsParser{
        #region Constants

        private const string InfoSection = "Info";
        /// <summary>
        /// Filled with the 1-based formula number, so index 0 reads section "Formula 1".
        /// </summary>
        private const string FormulaSection = "Formula {0}";

        /// <summary>
        /// Every validation error is wrapped in this text, with the detail placed inside the
        /// brackets.
        /// </summary>
        private const string InvalidResultsFileMessage = "Invalid results.ini file [{0}]";
        private const string ResultsIni = "results.ini";

        #endregion

        /// <summary>
        /// Replaced on each ParseResults call. Two overlapping calls on one instance would
        /// therefore read through the same reader.
        /// </summary>
        private INIReader _iniReader;

        #region IForm32ResultsParser Members

        public IForm32Result ParseResults(string iniPath){
            // iniPath is a directory. The file name results.ini is always appended to it.
            _iniReader = new INIReader(System.IO.Path.Combine(iniPath, ResultsIni));

            EFormulationType type = ParseFormulationType();
            string xcFileName = _iniReader.ReadString(InfoSection, "XC file name");
            string baseName = _iniReader.ReadString(InfoSection, "Base name");
            int baseNumber = _iniReader.ReadInt(InfoSection, "Base number");
            EFormulationBaseType baseType = ParseFormulationBaseType();
            bool whiteTopOff = ReadOnOffAsBool(InfoSection, "White top up");
            bool coloredTopOff = ReadOnOffAsBool(InfoSection, "Colored top up");
            double effectiveShotSize = _iniReader.ReadDoubleEnglish(InfoSection, "Effective shot size");
            EMelbezaIlluminant illuminant = ParsePrimaryIlluminant();
            DateTime dateTime = ParseDateAndTime();
            Lab desiredLab = ParseDesiredLab();
            // A count of 0 leaves Formulas empty. The loop reads exactly this many sections,
            // whatever the file actually holds.
            int numberOfFormulas = _iniReader.ReadInt(InfoSection, "Number of formulas");

            // The sort method is not read from the file. It is always BalanceDefault.
            var result = new Form32Result(type, xcFileName, baseName, baseNumber, baseType, whiteTopOff, coloredTopOff, EFormulationSortMethod.BalanceDefault, effectiveShotSize, illuminant, dateTime, desiredLab);

            for (int i = 0; i < numberOfFormulas; i++){
                result.AddFormulaResult(GetFormulaResult(i));
            }

            return result;
        }

        #endregion

        #region Methods
        
        private IForm32FormulaResult GetFormulaResult(int formulaIndex){
            // Converts the 0-based loop index to the 1-based number used in section names and in
            // the result's number string.
            int formulaNumber = formulaIndex+1;
            string formulaSectionName = string.Format(FormulaSection, formulaNumber);

            Lab lab = ParseLab(formulaSectionName);
            double volume = _iniReader.ReadDoubleEnglish(formulaSectionName, "Volume");
            int category = _iniReader.ReadInt(formulaSectionName, "Formula Category");
            double matchRating = _iniReader.ReadDoubleEnglish(formulaSectionName, "Match Rating");
            // The stored rating is divided by 4 and rounded to two decimals. For example, 3.0
            // becomes 0.75.
            matchRating = Math.Round(matchRating/4, 2);

            //4.00 scale was enforced in v7.0.3. the following will get the correct value for consumer based on the
            //  previous'the match rating entry and the original matchrating
            double origMatchRating = -1;
            // The value is read as a string first, so an absent key leaves origMatchRating at -1.
            // Unlike Match Rating, this value is not divided by 4.
            string originalMatchRating = _iniReader.ReadString(formulaSectionName, "Original Match Rating");
            if (!string.IsNullOrEmpty(originalMatchRating)){
                origMatchRating = _iniReader.ReadDoubleEnglish(formulaSectionName, "Original Match Rating");
            }


            // Unlike L, a and b, the three DE values are read without any presence check.
            double de1 = _iniReader.ReadDoubleEnglish(formulaSectionName, "Real DE1");
            double de2 = _iniReader.ReadDoubleEnglish(formulaSectionName, "Real DE2");
            double de3 = _iniReader.ReadDoubleEnglish(formulaSectionName, "Real DE3");

            // The formula number is passed as its decimal string, for example "1".
            var formulationResult = new Form32FormulaResult(formulaNumber.ToString(), lab, volume, category, matchRating, origMatchRating, de1, de2, de3);

            // Pigment keys inside this section are numbered from 1 up to this count.
            int numberOfPigments = _iniReader.ReadInt(formulaSectionName, "Number of pigments");

            for (int i = 0; i < numberOfPigments; i++){
                formulationResult.AddPigmentQuantity(GetPigmentQuantity(formulaSectionName, i));
            }

            return formulationResult;
        }

        /// <summary>
        /// Reads the keys "Pigment #n name", "ounces", "shots" and "cf" for n = pigmentIndex + 1.
        /// Ounces and shots are whole numbers.
        /// </summary>
        private IForm32PigmentQuantity GetPigmentQuantity(string section, int pigmentIndex){
            int pigmentNumber = pigmentIndex+1;

            string name = _iniReader.ReadString(section, string.Format("Pigment #{0} name", pigmentNumber));
            int ounces = _iniReader.ReadInt(section, string.Format("Pigment #{0} ounces", pigmentNumber));
            int shots = _iniReader.ReadInt(section, string.Format("Pigment #{0} shots", pigmentNumber));

            double costFactor;
            // A missing or unparsable cost factor becomes -1. Like the other numbers, this parse
            // uses the English format regardless of the current culture.
            if (!Double.TryParse(_iniReader.ReadString(section, string.Format("Pigment #{0} cf", pigmentNumber)), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out costFactor)){
                costFactor = -1;
            }

            return new Form32PigmentQuantity(name, ounces, shots, costFactor);
        }

        /// <summary>
        /// The match ignores case because of ToLower. Both "correct from formula" and "correction"
        /// map to Correction. An empty value throws, and any other text throws with the value
        /// quoted.
        /// </summary>
        private EFormulationType ParseFormulationType(){
            string value = _iniReader.ReadString(InfoSection, "Type");
            if (string.IsNullOrEmpty(value)){
                throw new Exception(string.Format(InvalidResultsFileMessage, "No 'Type' argument"));
            }

            switch (value.ToLower()){
                case "color match":
                    return EFormulationType.ColorMatch;
                case "correct from formula":
                case "correction":
                    return EFormulationType.Correction;
                default:
                    throw new Exception(string.Format(InvalidResultsFileMessage, string.Format("Unknown 'Type' argument value of '{0}'", value)));
            }
        }

        /// <summary>
        /// Accepts opaque, clear or colored in any letter case. Anything else, or an empty value,
        /// throws.
        /// </summary>
        private EFormulationBaseType ParseFormulationBaseType(){
            string value = _iniReader.ReadString(InfoSection, "Base type");
            if (string.IsNullOrEmpty(value)){
                throw new Exception(string.Format(InvalidResultsFileMessage, "No 'Base type' argument"));
            }

            switch (value.ToLower()){
                case "opaque":
                    return EFormulationBaseType.Opaque;
                case "clear":
                    return EFormulationBaseType.Clear;
                case "colored":
                    return EFormulationBaseType.Colored;
                default:
                    throw new Exception(string.Format(InvalidResultsFileMessage, string.Format("Unknown 'Base type' argument value of '{0}'", value)));
            }
        }

        /// <summary>
        /// The key is spelled "Primary illuminate" in the file. The match ignores case, and only
        /// daylight, incandescent and fluorescent are accepted.
        /// </summary>
        private EMelbezaIlluminant ParsePrimaryIlluminant(){
            string value = _iniReader.ReadString(InfoSection, "Primary illuminate");
            if (string.IsNullOrEmpty(value)){
                throw new Exception(string.Format(InvalidResultsFileMessage, "No 'Primary illuminate' argument"));
            }

            switch (value.ToLower()){
                case "daylight":
                    return EMelbezaIlluminant.Daylight;
                case "incandescent":
                    return EMelbezaIlluminant.Incandescent;
                case "fluorescent":
                    return EMelbezaIlluminant.Fluorescent;
                default:
                    throw new Exception(string.Format(InvalidResultsFileMessage, string.Format("Unknown 'Primary illuminate' argument value of '{0}'", value)));
            }
        }

        /// <summary>
        /// A missing Date or Time throws. When both are present, they are joined with a space and
        /// parsed. A parse failure does not throw and returns the current local time instead.
        /// </summary>
        private DateTime ParseDateAndTime(){
            var dateStr = _iniReader.ReadString(InfoSection, "Date");
            if (string.IsNullOrEmpty(dateStr))
                throw new Exception(string.Format(InvalidResultsFileMessage, "No 'Date' argument"));

            string timeStr = _iniReader.ReadString(InfoSection, "Time");
            if (string.IsNullOrEmpty(timeStr))
                throw new Exception(string.Format(InvalidResultsFileMessage, "No 'Time' argument"));

            try{
                return StringUtils.ToDateTimeEnglish(string.Format("{0} {1}", dateStr, timeStr));
            } catch{
                return DateTime.Now;
            }
        }

        /// <summary>
        /// The desired colour's L, a and b keys sit directly in the Info section.
        /// </summary>
        private Lab ParseDesiredLab(){
            return ParseLab(InfoSection);
        }

        /// <summary>
        /// Each of L, a and b must be present and non-empty, or the method throws. The error
        /// message names the key but not the section.
        /// </summary>
        private Lab ParseLab(string section){
            string lab = _iniReader.ReadString(section, "L");
            if (string.IsNullOrEmpty(lab))
                throw new Exception(string.Format(InvalidResultsFileMessage, "No 'L' argument"));
            double l = StringUtils.ToDoubleEnglish(lab);

            lab = _iniReader.ReadString(section, "a");
            if (string.IsNullOrEmpty(lab))
                throw new Exception(string.Format(InvalidResultsFileMessage, "No 'a' argument"));
            double a = StringUtils.ToDoubleEnglish(lab);

            lab = _iniReader.ReadString(section, "b");
            if (string.IsNullOrEmpty(lab))
                throw new Exception(string.Format(InvalidResultsFileMessage, "No 'b' argument"));
            double b = StringUtils.ToDoubleEnglish(lab);

            return new Lab(l, a, b);
        }

        /// <summary>
        /// Only an empty value or "off" in any case gives false. Any other text, such as "On",
        /// "yes" or "0", gives true.
        /// </summary>
        private bool ReadOnOffAsBool(string section, string key){
            string valueAsString = _iniReader.ReadString(section, key);
            return !(string.IsNullOrEmpty(valueAsString) || valueAsString.ToLower().Equals("off"));
        }

        #endregion
    }
}
