/*
 * Reads formula book, can size and delimiter rows into the typed tables of FormulaBookDataSet, all
 * over the shared MelbeZaConnectionString1 setting. Each adapter gives TypedTableAdapter its table
 * name, its base select and its key column. Its filtered queries append a parameterised WHERE
 * clause to that same select, so the returned columns stay the ones the typed table declares.
 */
using System;
using System.Data;

namespace GalsaRio.MelbeZa.FormulaBookDataSetTableAdapters
{

    public partial class FORMULABOOKTableAdapter : TypedTableAdapter<FormulaBookDataSet.FORMULABOOKDataTable>
    {
        private const string SelectSql = "SELECT FormulaBookId, FormulaBookName, FormulaBookPart, FormulaBookVersion, FormulaBookPath FROM FORMULABOOK";

        public FORMULABOOKTableAdapter() : base(Settings.Default.MelbeZaConnectionString1, "FORMULABOOK", SelectSql, "FormulaBookId")
        {
        }

        public FormulaBookDataSet.FORMULABOOKDataTable GetDataByFormulaBookName(string formulaBookName)
        {
            // Returns every row with exactly that name: an empty table when none matches, and more
            // than one row if names repeat.
            return GetData(SelectSql + " WHERE FormulaBookName = @FormulaBookName", "@FormulaBookName", formulaBookName);
        }
    }

    public partial class CANSIZESTableAdapter : TypedTableAdapter<FormulaBookDataSet.CANSIZESDataTable>
    {
        private const string SelectSql = "SELECT CanSizeId, CanName, CanVolume, CanIndex, FormulaBookId, IsDefault, ShortName FROM CANSIZES";

        public CANSIZESTableAdapter() : base(Settings.Default.MelbeZaConnectionString1, "CANSIZES", SelectSql, "CanSizeId")
        {
        }

        public FormulaBookDataSet.CANSIZESDataTable GetDataByFormulaBookID(Guid formulaBookId)
        {
            // Rows come back sorted by CanIndex, so the can sizes of a book arrive in that index
            // order.
            return GetData(SelectSql + " WHERE FormulaBookId = @FormulaBookId ORDER BY CanIndex", "@FormulaBookId", formulaBookId);
        }

        public FormulaBookDataSet.CANSIZESDataTable GetDataById(Guid canSizeId)
        {
            return GetData(SelectSql + " WHERE CanSizeId = @CanSizeId", "@CanSizeId", canSizeId);
        }

        /// <summary>
        /// The native can size of the formula.
        /// </summary>
        public FormulaBookDataSet.CANSIZESDataTable GetDataByFormulaId(Guid formulaId)
        {
            // The columns are qualified with CANSIZES because the join also reads FORMULAS. A
            // formula id with no row, or one whose NativeCanSizeId matches no can size, gives an
            // empty table.
            return GetData("SELECT CANSIZES.CanSizeId, CANSIZES.CanName, CANSIZES.CanVolume, CANSIZES.CanIndex, CANSIZES.FormulaBookId, CANSIZES.IsDefault, CANSIZES.ShortName FROM CANSIZES INNER JOIN FORMULAS ON FORMULAS.NativeCanSizeId = CANSIZES.CanSizeId" +
                           " WHERE FORMULAS.FormulaId = @FormulaId", "@FormulaId", formulaId);
        }
    }

    public partial class DELIMITERSTableAdapter : TypedTableAdapter<FormulaBookDataSet.DELIMITERSDataTable>
    {
        private const string SelectSql = "SELECT DelimiterId, FormulaBookId, MajorUnit, MajorPrefix, MajorSuffix, MajorTitle, MinorUnit, MinorPrefix, MinorSuffix, MinorTitle, SubMinorUnit, SubMinorPrefix, SubMinorSuffix, SubMinorTitle, SubSubMinorUnit, SubSubMinorPrefix, SubSubMinorSuffix, SubSubMinorTitle, TerminationString FROM DELIMITERS";

        public DELIMITERSTableAdapter() : base(Settings.Default.MelbeZaConnectionString1, "DELIMITERS", SelectSql, "DelimiterId")
        {
        }
    }
}
