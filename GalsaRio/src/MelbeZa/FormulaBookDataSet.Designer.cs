using System;
using System.Data;

namespace GalsaRio.MelbeZa
{
    /// <summary>
    /// Typed data set of a schema 1 formula book: the book, its can sizes and its delimiters.
    /// </summary>
    public partial class FormulaBookDataSet : DataSet
    {
        public FormulaBookDataSet()
        {
            DataSetName = "FormulaBookDataSet";
            Tables.Add(FORMULABOOK = new FORMULABOOKDataTable());
            Tables.Add(CANSIZES = new CANSIZESDataTable());
            Tables.Add(DELIMITERS = new DELIMITERSDataTable());
        }

        public FORMULABOOKDataTable FORMULABOOK { get; }
        public CANSIZESDataTable CANSIZES { get; }
        public DELIMITERSDataTable DELIMITERS { get; }

        public partial class FORMULABOOKDataTable : TypedTable<FORMULABOOKRow>
        {
            public FORMULABOOKDataTable() : base("FORMULABOOK", builder => new FORMULABOOKRow(builder),
                Column("FormulaBookId", typeof(Guid)),
                Column("FormulaBookName", typeof(string), 255),
                Column("FormulaBookPart", typeof(string), 50),
                Column("FormulaBookVersion", typeof(string), 50),
                Column("FormulaBookPath", typeof(string), 255))
            {
            }
            public FORMULABOOKRow NewFORMULABOOKRow() => NewTypedRow();
            public void AddFORMULABOOKRow(FORMULABOOKRow row) => Rows.Add(row);
        }

        public partial class FORMULABOOKRow : TypedRow
        {
            internal FORMULABOOKRow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid FormulaBookId { get => Get<Guid>("FormulaBookId"); set => Set("FormulaBookId", value); }
            public string FormulaBookName { get => Get<string>("FormulaBookName"); set => Set("FormulaBookName", value); }
            public string FormulaBookPart { get => Get<string>("FormulaBookPart"); set => Set("FormulaBookPart", value); }
            public string FormulaBookVersion { get => Get<string>("FormulaBookVersion"); set => Set("FormulaBookVersion", value); }
            public string FormulaBookPath { get => Get<string>("FormulaBookPath"); set => Set("FormulaBookPath", value); }
        }

        public partial class CANSIZESDataTable : TypedTable<CANSIZESRow>
        {
            public CANSIZESDataTable() : base("CANSIZES", builder => new CANSIZESRow(builder),
                Column("CanSizeId", typeof(Guid)),
                Column("CanName", typeof(string), 50),
                Column("CanVolume", typeof(double)),
                Column("CanIndex", typeof(int)),
                Column("FormulaBookId", typeof(Guid)),
                Column("IsDefault", typeof(bool)),
                Column("ShortName", typeof(string), 50))
            {
            }
            public CANSIZESRow NewCANSIZESRow() => NewTypedRow();
            public void AddCANSIZESRow(CANSIZESRow row) => Rows.Add(row);
        }

        public partial class CANSIZESRow : TypedRow
        {
            internal CANSIZESRow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid CanSizeId { get => Get<Guid>("CanSizeId"); set => Set("CanSizeId", value); }
            public string CanName { get => Get<string>("CanName"); set => Set("CanName", value); }
            public double CanVolume { get => Get<double>("CanVolume"); set => Set("CanVolume", value); }
            public int CanIndex { get => Get<int>("CanIndex"); set => Set("CanIndex", value); }
            public Guid FormulaBookId { get => Get<Guid>("FormulaBookId"); set => Set("FormulaBookId", value); }
            public bool IsDefault { get => Get<bool>("IsDefault"); set => Set("IsDefault", value); }
            public string ShortName { get => Get<string>("ShortName"); set => Set("ShortName", value); }
        }

        public partial class DELIMITERSDataTable : TypedTable<DELIMITERSRow>
        {
            public DELIMITERSDataTable() : base("DELIMITERS", builder => new DELIMITERSRow(builder),
                Column("DelimiterId", typeof(Guid)),
                Column("FormulaBookId", typeof(Guid)),
                Column("MajorUnit", typeof(double)),
                Column("MajorPrefix", typeof(string), 50),
                Column("MajorSuffix", typeof(string), 50),
                Column("MajorTitle", typeof(string), 50),
                Column("MinorUnit", typeof(decimal)),
                Column("MinorPrefix", typeof(string), 50),
                Column("MinorSuffix", typeof(string), 50),
                Column("MinorTitle", typeof(string), 50),
                Column("SubMinorUnit", typeof(decimal)),
                Column("SubMinorPrefix", typeof(string), 50),
                Column("SubMinorSuffix", typeof(string), 50),
                Column("SubMinorTitle", typeof(string), 50),
                Column("SubSubMinorUnit", typeof(decimal)),
                Column("SubSubMinorPrefix", typeof(string), 50),
                Column("SubSubMinorSuffix", typeof(string), 50),
                Column("SubSubMinorTitle", typeof(string), 50),
                Column("TerminationString", typeof(string), 50))
            {
            }
            public DELIMITERSRow NewDELIMITERSRow() => NewTypedRow();
            public void AddDELIMITERSRow(DELIMITERSRow row) => Rows.Add(row);
        }

        public partial class DELIMITERSRow : TypedRow
        {
            internal DELIMITERSRow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid DelimiterId { get => Get<Guid>("DelimiterId"); set => Set("DelimiterId", value); }
            public Guid FormulaBookId { get => Get<Guid>("FormulaBookId"); set => Set("FormulaBookId", value); }
            public double MajorUnit { get => Get<double>("MajorUnit"); set => Set("MajorUnit", value); }
            public string MajorPrefix { get => Get<string>("MajorPrefix"); set => Set("MajorPrefix", value); }
            public string MajorSuffix { get => Get<string>("MajorSuffix"); set => Set("MajorSuffix", value); }
            public string MajorTitle { get => Get<string>("MajorTitle"); set => Set("MajorTitle", value); }
            public decimal MinorUnit { get => Get<decimal>("MinorUnit"); set => Set("MinorUnit", value); }
            public string MinorPrefix { get => Get<string>("MinorPrefix"); set => Set("MinorPrefix", value); }
            public string MinorSuffix { get => Get<string>("MinorSuffix"); set => Set("MinorSuffix", value); }
            public string MinorTitle { get => Get<string>("MinorTitle"); set => Set("MinorTitle", value); }
            public decimal SubMinorUnit { get => Get<decimal>("SubMinorUnit"); set => Set("SubMinorUnit", value); }
            public string SubMinorPrefix { get => Get<string>("SubMinorPrefix"); set => Set("SubMinorPrefix", value); }
            public string SubMinorSuffix { get => Get<string>("SubMinorSuffix"); set => Set("SubMinorSuffix", value); }
            public string SubMinorTitle { get => Get<string>("SubMinorTitle"); set => Set("SubMinorTitle", value); }
            public decimal SubSubMinorUnit { get => Get<decimal>("SubSubMinorUnit"); set => Set("SubSubMinorUnit", value); }
            public string SubSubMinorPrefix { get => Get<string>("SubSubMinorPrefix"); set => Set("SubSubMinorPrefix", value); }
            public string SubSubMinorSuffix { get => Get<string>("SubSubMinorSuffix"); set => Set("SubSubMinorSuffix", value); }
            public string SubSubMinorTitle { get => Get<string>("SubSubMinorTitle"); set => Set("SubSubMinorTitle", value); }
            public string TerminationString { get => Get<string>("TerminationString"); set => Set("TerminationString", value); }
        }
    }
}
