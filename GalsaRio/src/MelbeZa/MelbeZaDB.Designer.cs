using System;
using System.Data;

namespace GalsaRio.MelbeZa
{
    /// <summary>
    /// Typed data set of the MelbeZa settings database: colorant costs, colorant set settings, price bands and color harmony settings.
    /// </summary>
    public partial class MelbeZaDB : DataSet
    {
        public MelbeZaDB()
        {
            DataSetName = "MelbeZaDB";
            Tables.Add(COLORANTCOSTS = new COLORANTCOSTSDataTable());
            Tables.Add(COLORANTSETSETTINGS = new COLORANTSETSETTINGSDataTable());
            Tables.Add(PRICEBANDS = new PRICEBANDSDataTable());
            Tables.Add(COLORHARMONYSETTINGS = new COLORHARMONYSETTINGSDataTable());
        }

        public COLORANTCOSTSDataTable COLORANTCOSTS { get; }
        public COLORANTSETSETTINGSDataTable COLORANTSETSETTINGS { get; }
        public PRICEBANDSDataTable PRICEBANDS { get; }
        public COLORHARMONYSETTINGSDataTable COLORHARMONYSETTINGS { get; }

        public partial class COLORANTCOSTSDataTable : TypedTable<COLORANTCOSTSRow>
        {
            public COLORANTCOSTSDataTable() : base("COLORANTCOSTS", builder => new COLORANTCOSTSRow(builder),
                Column("ColorantID", typeof(string), 50),
                Column("ColorantSetName", typeof(string), 255),
                Column("DatabasePartNumber", typeof(string), 50),
                Column("DatabaseVersionNumber", typeof(string), 50),
                Column("ColorantCost", typeof(double)),
                Column("IsAvailableForFormulation", typeof(string), 1))
            {
            }
            public COLORANTCOSTSRow NewCOLORANTCOSTSRow() => NewTypedRow();
            public void AddCOLORANTCOSTSRow(COLORANTCOSTSRow row) => Rows.Add(row);
        }

        public partial class COLORANTCOSTSRow : TypedRow
        {
            internal COLORANTCOSTSRow(DataRowBuilder builder) : base(builder)
            {
            }
            public string ColorantID { get => Get<string>("ColorantID"); set => Set("ColorantID", value); }
            public string ColorantSetName { get => Get<string>("ColorantSetName"); set => Set("ColorantSetName", value); }
            public string DatabasePartNumber { get => Get<string>("DatabasePartNumber"); set => Set("DatabasePartNumber", value); }
            public string DatabaseVersionNumber { get => Get<string>("DatabaseVersionNumber"); set => Set("DatabaseVersionNumber", value); }
            public double ColorantCost { get => Get<double>("ColorantCost"); set => Set("ColorantCost", value); }
            public string IsAvailableForFormulation { get => Get<string>("IsAvailableForFormulation"); set => Set("IsAvailableForFormulation", value); }
        }

        public partial class COLORANTSETSETTINGSDataTable : TypedTable<COLORANTSETSETTINGSRow>
        {
            public COLORANTSETSETTINGSDataTable() : base("COLORANTSETSETTINGS", builder => new COLORANTSETSETTINGSRow(builder),
                Column("ColorantSetName", typeof(string), 255),
                Column("CanVolumeUnit", typeof(string), 50),
                Column("CurrencyCode", typeof(string), 10))
            {
            }
            public COLORANTSETSETTINGSRow NewCOLORANTSETSETTINGSRow() => NewTypedRow();
            public void AddCOLORANTSETSETTINGSRow(COLORANTSETSETTINGSRow row) => Rows.Add(row);
        }

        public partial class COLORANTSETSETTINGSRow : TypedRow
        {
            internal COLORANTSETSETTINGSRow(DataRowBuilder builder) : base(builder)
            {
            }
            public string ColorantSetName { get => Get<string>("ColorantSetName"); set => Set("ColorantSetName", value); }
            public string CanVolumeUnit { get => Get<string>("CanVolumeUnit"); set => Set("CanVolumeUnit", value); }
            public string CurrencyCode { get => Get<string>("CurrencyCode"); set => Set("CurrencyCode", value); }
        }

        public partial class PRICEBANDSDataTable : TypedTable<PRICEBANDSRow>
        {
            public PRICEBANDSDataTable() : base("PRICEBANDS", builder => new PRICEBANDSRow(builder),
                Column("BandNum", typeof(int)),
                Column("BandId", typeof(string), 50),
                Column("MaximumPrice", typeof(double)))
            {
            }
            public PRICEBANDSRow NewPRICEBANDSRow() => NewTypedRow();
            public void AddPRICEBANDSRow(PRICEBANDSRow row) => Rows.Add(row);
        }

        public partial class PRICEBANDSRow : TypedRow
        {
            internal PRICEBANDSRow(DataRowBuilder builder) : base(builder)
            {
            }
            public int BandNum { get => Get<int>("BandNum"); set => Set("BandNum", value); }
            public string BandId { get => Get<string>("BandId"); set => Set("BandId", value); }
            public double MaximumPrice { get => Get<double>("MaximumPrice"); set => Set("MaximumPrice", value); }
        }

        public partial class COLORHARMONYSETTINGSDataTable : TypedTable<COLORHARMONYSETTINGSRow>
        {
            public COLORHARMONYSETTINGSDataTable() : base("COLORHARMONYSETTINGS", builder => new COLORHARMONYSETTINGSRow(builder),
                Column("ColorHarmonyName", typeof(string), 50),
                Column("IsEnabled", typeof(string), 1))
            {
            }
            public COLORHARMONYSETTINGSRow NewCOLORHARMONYSETTINGSRow() => NewTypedRow();
            public void AddCOLORHARMONYSETTINGSRow(COLORHARMONYSETTINGSRow row) => Rows.Add(row);
        }

        public partial class COLORHARMONYSETTINGSRow : TypedRow
        {
            internal COLORHARMONYSETTINGSRow(DataRowBuilder builder) : base(builder)
            {
            }
            public string ColorHarmonyName { get => Get<string>("ColorHarmonyName"); set => Set("ColorHarmonyName", value); }
            public string IsEnabled { get => Get<string>("IsEnabled"); set => Set("IsEnabled", value); }
        }
    }
}
