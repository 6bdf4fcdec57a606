/*
 * Extends the formula book contract with one operation that builds a formula book from converter
 * data.
 */
using SoldaTix;
using EvreRo.Crf;

namespace RaimaNet.Dao
{
    public interface IFormulaBookDaoRaima : IFormulaBookDao
    {
        void CreateFormulaBook(string name, IMelbezaDatabaseConverterData melbezaDatabaseConverterData, IDelimiters delimiters, IConversionLogger formulaBookLogger, bool generateRaimaData, bool isCrf);
    }
}
