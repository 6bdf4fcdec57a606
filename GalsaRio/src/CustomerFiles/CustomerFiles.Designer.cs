using System;
using System.Data;

namespace GalsaRio.CustomerFiles
{
    /// <summary>
    /// Typed data set of the CUSTOMER database (customers, their colors and formulas, products, can sizes, colorants, units, reflectances and gloss).
    /// </summary>
    public partial class CustomerFiles : DataSet
    {
        public CustomerFiles()
        {
            DataSetName = "CustomerFiles";
            Tables.Add(CUSTOMER = new CUSTOMERDataTable());
            Tables.Add(COLOR = new COLORDataTable());
            Tables.Add(FORMULA = new FORMULADataTable());
            Tables.Add(PRODUCTINFO = new PRODUCTINFODataTable());
            Tables.Add(CANSIZE = new CANSIZEDataTable());
            Tables.Add(AVAILABLECANSIZES = new AVAILABLECANSIZESDataTable());
            Tables.Add(COLORANT = new COLORANTDataTable());
            Tables.Add(ALLCOLORANTS = new ALLCOLORANTSDataTable());
            Tables.Add(UNITS = new UNITSDataTable());
            Tables.Add(REFLECTANCES = new REFLECTANCESDataTable());
            Tables.Add(GLOSS = new GLOSSDataTable());
            Tables.Add(BASE803 = new BASE803DataTable());
            Tables.Add(CustomerFormulaView = new CustomerFormulaViewDataTable());
            Tables.Add(FORMULAWithCustomerID = new FORMULAWithCustomerIDDataTable());
            Tables.Add(CanSizeView = new CanSizeViewDataTable());
        }

        public CUSTOMERDataTable CUSTOMER { get; }
        public COLORDataTable COLOR { get; }
        public FORMULADataTable FORMULA { get; }
        public PRODUCTINFODataTable PRODUCTINFO { get; }
        public CANSIZEDataTable CANSIZE { get; }
        public AVAILABLECANSIZESDataTable AVAILABLECANSIZES { get; }
        public COLORANTDataTable COLORANT { get; }
        public ALLCOLORANTSDataTable ALLCOLORANTS { get; }
        public UNITSDataTable UNITS { get; }
        public REFLECTANCESDataTable REFLECTANCES { get; }
        public GLOSSDataTable GLOSS { get; }
        public BASE803DataTable BASE803 { get; }
        public CustomerFormulaViewDataTable CustomerFormulaView { get; }
        public FORMULAWithCustomerIDDataTable FORMULAWithCustomerID { get; }
        public CanSizeViewDataTable CanSizeView { get; }

        /// <summary>
        /// Kind of a stored REFLECTANCES row (its Type column).
        /// </summary>
        public enum ReflectanceType : short
        {
            Unknown = 0,
            XriteIncluded = 1,
            Reflectance = 2,
            Df100 = 3,
            ColorgenIncluded = 4
        }

        public partial class CUSTOMERDataTable : TypedTable<CUSTOMERRow>
        {
            public CUSTOMERDataTable() : base("CUSTOMER", builder => new CUSTOMERRow(builder),
                Column("CUSTOMERID", typeof(Guid)),
                Column("LASTNAME", typeof(string), 50),
                Column("FIRSTNAME", typeof(string), 50),
                Column("PHONENUMBER", typeof(string), 50),
                Column("CONTRACTOR", typeof(bool)),
                Column("CITYSTATEZIP", typeof(string), 255),
                Column("STREET", typeof(string), 255),
                Column("EMAIL", typeof(string), 255),
                Column("CREATIONDATE", typeof(DateTime)),
                Column("IMPORTDATE", typeof(DateTime)),
                Column("STOREID", typeof(string), 255),
                Column("MarketDataConsentGranted", typeof(bool)),
                Column("DataStorageConsentGranted", typeof(bool)))
            {
            }
            public CUSTOMERRow NewCUSTOMERRow() => NewTypedRow();
            public void AddCUSTOMERRow(CUSTOMERRow row) => Rows.Add(row);
        }

        public partial class CUSTOMERRow : TypedRow
        {
            internal CUSTOMERRow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid CUSTOMERID { get => Get<Guid>("CUSTOMERID"); set => Set("CUSTOMERID", value); }
            public string LASTNAME { get => Get<string>("LASTNAME"); set => Set("LASTNAME", value); }
            public string FIRSTNAME { get => Get<string>("FIRSTNAME"); set => Set("FIRSTNAME", value); }
            public string PHONENUMBER { get => Get<string>("PHONENUMBER"); set => Set("PHONENUMBER", value); }
            public bool CONTRACTOR { get => Get<bool>("CONTRACTOR"); set => Set("CONTRACTOR", value); }
            public string CITYSTATEZIP { get => Get<string>("CITYSTATEZIP"); set => Set("CITYSTATEZIP", value); }
            public string STREET { get => Get<string>("STREET"); set => Set("STREET", value); }
            public string EMAIL { get => Get<string>("EMAIL"); set => Set("EMAIL", value); }
            public DateTime CREATIONDATE { get => Get<DateTime>("CREATIONDATE"); set => Set("CREATIONDATE", value); }
            public DateTime IMPORTDATE { get => Get<DateTime>("IMPORTDATE"); set => Set("IMPORTDATE", value); }
            public string STOREID { get => Get<string>("STOREID"); set => Set("STOREID", value); }
            public bool MarketDataConsentGranted { get => Get<bool>("MarketDataConsentGranted"); set => Set("MarketDataConsentGranted", value); }
            public bool DataStorageConsentGranted { get => Get<bool>("DataStorageConsentGranted"); set => Set("DataStorageConsentGranted", value); }
            public bool IsLASTNAMENull() => IsNull("LASTNAME");
            public bool IsFIRSTNAMENull() => IsNull("FIRSTNAME");
            public bool IsPHONENUMBERNull() => IsNull("PHONENUMBER");
            public bool IsCONTRACTORNull() => IsNull("CONTRACTOR");
            public bool IsCITYSTATEZIPNull() => IsNull("CITYSTATEZIP");
            public bool IsSTREETNull() => IsNull("STREET");
            public bool IsEMAILNull() => IsNull("EMAIL");
        }

        public partial class COLORDataTable : TypedTable<COLORRow>
        {
            public COLORDataTable() : base("COLOR", builder => new COLORRow(builder),
                Column("COLORID", typeof(Guid)),
                Column("CUSTOMERID", typeof(Guid)),
                Column("R", typeof(short)),
                Column("G", typeof(short)),
                Column("B", typeof(short)),
                Column("SNAPSHOT", typeof(byte[])))
            {
            }
            public COLORRow NewCOLORRow() => NewTypedRow();
            public void AddCOLORRow(COLORRow row) => Rows.Add(row);
        }

        public partial class COLORRow : TypedRow
        {
            internal COLORRow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid COLORID { get => Get<Guid>("COLORID"); set => Set("COLORID", value); }
            public Guid CUSTOMERID { get => Get<Guid>("CUSTOMERID"); set => Set("CUSTOMERID", value); }
            public short R { get => Get<short>("R"); set => Set("R", value); }
            public short G { get => Get<short>("G"); set => Set("G", value); }
            public short B { get => Get<short>("B"); set => Set("B", value); }
            public byte[] SNAPSHOT { get => Get<byte[]>("SNAPSHOT"); set => Set("SNAPSHOT", value); }
            public bool IsRNull() => IsNull("R");
            public bool IsGNull() => IsNull("G");
            public bool IsBNull() => IsNull("B");
            public void SetRNull() => Set("R", null);
            public void SetGNull() => Set("G", null);
            public void SetBNull() => Set("B", null);
        }

        public partial class FORMULADataTable : TypedTable<FORMULARow>
        {
            public FORMULADataTable() : base("FORMULA", builder => new FORMULARow(builder),
                Column("FORMULAID", typeof(Guid)),
                Column("COLORID", typeof(Guid)),
                Column("PRODUCTID", typeof(Guid)),
                Column("FORMULACODE", typeof(string), 50),
                Column("AUTOFORMULACODE", typeof(bool)),
                Column("BASEAMT", typeof(double)),
                Column("JOBDESC", typeof(string), 255),
                Column("COLORDESC", typeof(string), 255),
                Column("NOTES", typeof(string), 255),
                Column("STOREID", typeof(string), 255),
                Column("DATETIME", typeof(DateTime)),
                Column("COLORNAME", typeof(string), 255),
                Column("COLORNUMBER", typeof(string), 255),
                Column("COLORSRC", typeof(string), 255),
                Column("ILLUMINANT", typeof(short)),
                Column("MODE", typeof(string), 50),
                Column("DEFAULTCAN", typeof(string), 50),
                Column("DATABASEPARTNUMBER", typeof(string), 50),
                Column("DATABASEVERSIONNUMBER", typeof(string), 10),
                Column("COLORANTFILE", typeof(string), 255))
            {
            }
            public DataColumn JOBDESCColumn => Columns["JOBDESC"];
            public DataColumn NOTESColumn => Columns["NOTES"];
            public FORMULARow NewFORMULARow() => NewTypedRow();
            public void AddFORMULARow(FORMULARow row) => Rows.Add(row);
        }

        public partial class FORMULARow : TypedRow
        {
            internal FORMULARow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid FORMULAID { get => Get<Guid>("FORMULAID"); set => Set("FORMULAID", value); }
            public Guid COLORID { get => Get<Guid>("COLORID"); set => Set("COLORID", value); }
            public Guid PRODUCTID { get => Get<Guid>("PRODUCTID"); set => Set("PRODUCTID", value); }
            public string FORMULACODE { get => Get<string>("FORMULACODE"); set => Set("FORMULACODE", value); }
            public bool AUTOFORMULACODE { get => Get<bool>("AUTOFORMULACODE"); set => Set("AUTOFORMULACODE", value); }
            public double BASEAMT { get => Get<double>("BASEAMT"); set => Set("BASEAMT", value); }
            public string JOBDESC { get => Get<string>("JOBDESC"); set => Set("JOBDESC", value); }
            public string COLORDESC { get => Get<string>("COLORDESC"); set => Set("COLORDESC", value); }
            public string NOTES { get => Get<string>("NOTES"); set => Set("NOTES", value); }
            public string STOREID { get => Get<string>("STOREID"); set => Set("STOREID", value); }
            public DateTime DATETIME { get => Get<DateTime>("DATETIME"); set => Set("DATETIME", value); }
            public string COLORNAME { get => Get<string>("COLORNAME"); set => Set("COLORNAME", value); }
            public string COLORNUMBER { get => Get<string>("COLORNUMBER"); set => Set("COLORNUMBER", value); }
            public string COLORSRC { get => Get<string>("COLORSRC"); set => Set("COLORSRC", value); }
            public short ILLUMINANT { get => Get<short>("ILLUMINANT"); set => Set("ILLUMINANT", value); }
            public string MODE { get => Get<string>("MODE"); set => Set("MODE", value); }
            public string DEFAULTCAN { get => Get<string>("DEFAULTCAN"); set => Set("DEFAULTCAN", value); }
            public string DATABASEPARTNUMBER { get => Get<string>("DATABASEPARTNUMBER"); set => Set("DATABASEPARTNUMBER", value); }
            public string DATABASEVERSIONNUMBER { get => Get<string>("DATABASEVERSIONNUMBER"); set => Set("DATABASEVERSIONNUMBER", value); }
            public string COLORANTFILE { get => Get<string>("COLORANTFILE"); set => Set("COLORANTFILE", value); }
            public bool IsFORMULACODENull() => IsNull("FORMULACODE");
            public bool IsJOBDESCNull() => IsNull("JOBDESC");
            public bool IsCOLORDESCNull() => IsNull("COLORDESC");
            public bool IsNOTESNull() => IsNull("NOTES");
            public bool IsCOLORANTFILENull() => IsNull("COLORANTFILE");
        }

        public partial class PRODUCTINFODataTable : TypedTable<PRODUCTINFORow>
        {
            public PRODUCTINFODataTable() : base("PRODUCTINFO", builder => new PRODUCTINFORow(builder),
                Column("PRODUCTID", typeof(Guid)),
                Column("UNITID", typeof(Guid)),
                Column("SUPPLIER", typeof(string), 255),
                Column("USETYPE", typeof(string), 255),
                Column("SHEEN", typeof(string), 255),
                Column("PRODLINE", typeof(string), 255),
                Column("BASE", typeof(string), 255))
            {
            }
            public PRODUCTINFORow NewPRODUCTINFORow() => NewTypedRow();
            public void AddPRODUCTINFORow(PRODUCTINFORow row) => Rows.Add(row);
        }

        public partial class PRODUCTINFORow : TypedRow
        {
            internal PRODUCTINFORow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid PRODUCTID { get => Get<Guid>("PRODUCTID"); set => Set("PRODUCTID", value); }
            public Guid UNITID { get => Get<Guid>("UNITID"); set => Set("UNITID", value); }
            public string SUPPLIER { get => Get<string>("SUPPLIER"); set => Set("SUPPLIER", value); }
            public string USETYPE { get => Get<string>("USETYPE"); set => Set("USETYPE", value); }
            public string SHEEN { get => Get<string>("SHEEN"); set => Set("SHEEN", value); }
            public string PRODLINE { get => Get<string>("PRODLINE"); set => Set("PRODLINE", value); }
            public string BASE { get => Get<string>("BASE"); set => Set("BASE", value); }
        }

        public partial class CANSIZEDataTable : TypedTable<CANSIZERow>
        {
            public CANSIZEDataTable() : base("CANSIZE", builder => new CANSIZERow(builder),
                Column("PRODUCTID", typeof(Guid)),
                Column("CANSIZE", typeof(string), 50),
                Column("BASEAMT", typeof(double)),
                Column("BARCODE", typeof(string), 50),
                Column("ALTBASE", typeof(string), 255))
            {
            }
            public CANSIZERow NewCANSIZERow() => NewTypedRow();
            public void AddCANSIZERow(CANSIZERow row) => Rows.Add(row);
            public CANSIZERow AddCANSIZERow(Guid PRODUCTID, string CANSIZE, double BASEAMT, string BARCODE, string ALTBASE) => (CANSIZERow)Rows.Add(PRODUCTID, CANSIZE, BASEAMT, BARCODE, ALTBASE);
        }

        public partial class CANSIZERow : TypedRow
        {
            internal CANSIZERow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid PRODUCTID { get => Get<Guid>("PRODUCTID"); set => Set("PRODUCTID", value); }
            public string CANSIZE { get => Get<string>("CANSIZE"); set => Set("CANSIZE", value); }
            public double BASEAMT { get => Get<double>("BASEAMT"); set => Set("BASEAMT", value); }
            public string BARCODE { get => Get<string>("BARCODE"); set => Set("BARCODE", value); }
            public string ALTBASE { get => Get<string>("ALTBASE"); set => Set("ALTBASE", value); }
        }

        public partial class AVAILABLECANSIZESDataTable : TypedTable<AVAILABLECANSIZESRow>
        {
            public AVAILABLECANSIZESDataTable() : base("AVAILABLECANSIZES", builder => new AVAILABLECANSIZESRow(builder),
                Column("AVAILABLECANSIZEID", typeof(Guid)),
                Column("PRODUCTID", typeof(Guid)),
                Column("CANSIZE", typeof(string), 50),
                Column("BASEAMT", typeof(double)),
                Column("BARCODE", typeof(string), 50))
            {
            }
            public AVAILABLECANSIZESRow NewAVAILABLECANSIZESRow() => NewTypedRow();
            public void AddAVAILABLECANSIZESRow(AVAILABLECANSIZESRow row) => Rows.Add(row);
        }

        public partial class AVAILABLECANSIZESRow : TypedRow
        {
            internal AVAILABLECANSIZESRow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid AVAILABLECANSIZEID { get => Get<Guid>("AVAILABLECANSIZEID"); set => Set("AVAILABLECANSIZEID", value); }
            public Guid PRODUCTID { get => Get<Guid>("PRODUCTID"); set => Set("PRODUCTID", value); }
            public string CANSIZE { get => Get<string>("CANSIZE"); set => Set("CANSIZE", value); }
            public double BASEAMT { get => Get<double>("BASEAMT"); set => Set("BASEAMT", value); }
            public string BARCODE { get => Get<string>("BARCODE"); set => Set("BARCODE", value); }
            public bool IsBARCODENull() => IsNull("BARCODE");
        }

        public partial class COLORANTDataTable : TypedTable<COLORANTRow>
        {
            public COLORANTDataTable() : base("COLORANT", builder => new COLORANTRow(builder),
                Column("FORMULAID", typeof(Guid)),
                Column("PIGMENTID", typeof(string), 50),
                Column("MAJOR", typeof(short)),
                Column("MINOR", typeof(short)),
                Column("SUBMINOR", typeof(short)),
                Column("SUBSUBMINOR", typeof(short)),
                Column("R", typeof(short)),
                Column("G", typeof(short)),
                Column("B", typeof(short)))
            {
            }
            public DataColumn PIGMENTIDColumn => Columns["PIGMENTID"];
            public COLORANTRow NewCOLORANTRow() => NewTypedRow();
            public void AddCOLORANTRow(COLORANTRow row) => Rows.Add(row);
        }

        public partial class COLORANTRow : TypedRow
        {
            internal COLORANTRow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid FORMULAID { get => Get<Guid>("FORMULAID"); set => Set("FORMULAID", value); }
            public string PIGMENTID { get => Get<string>("PIGMENTID"); set => Set("PIGMENTID", value); }
            public short MAJOR { get => Get<short>("MAJOR"); set => Set("MAJOR", value); }
            public short MINOR { get => Get<short>("MINOR"); set => Set("MINOR", value); }
            public short SUBMINOR { get => Get<short>("SUBMINOR"); set => Set("SUBMINOR", value); }
            public short SUBSUBMINOR { get => Get<short>("SUBSUBMINOR"); set => Set("SUBSUBMINOR", value); }
            public short R { get => Get<short>("R"); set => Set("R", value); }
            public short G { get => Get<short>("G"); set => Set("G", value); }
            public short B { get => Get<short>("B"); set => Set("B", value); }
            public bool IsRNull() => IsNull("R");
            public bool IsGNull() => IsNull("G");
            public bool IsBNull() => IsNull("B");
            public void SetRNull() => Set("R", null);
            public void SetGNull() => Set("G", null);
            public void SetBNull() => Set("B", null);
        }

        public partial class ALLCOLORANTSDataTable : TypedTable<ALLCOLORANTSRow>
        {
            public ALLCOLORANTSDataTable() : base("ALLCOLORANTS", builder => new ALLCOLORANTSRow(builder),
                Column("ColorantID", typeof(Guid)),
                Column("DATABASEPARTNUMBER", typeof(string), 50),
                Column("DATABASEVERSIONNUMBER", typeof(string), 10),
                Column("PIGMENTID", typeof(string), 50),
                Column("R", typeof(short)),
                Column("G", typeof(short)),
                Column("B", typeof(short)))
            {
            }
            public DataColumn PIGMENTIDColumn => Columns["PIGMENTID"];
            public ALLCOLORANTSRow NewALLCOLORANTSRow() => NewTypedRow();
            public void AddALLCOLORANTSRow(ALLCOLORANTSRow row) => Rows.Add(row);
        }

        public partial class ALLCOLORANTSRow : TypedRow
        {
            internal ALLCOLORANTSRow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid ColorantID { get => Get<Guid>("ColorantID"); set => Set("ColorantID", value); }
            public string DATABASEPARTNUMBER { get => Get<string>("DATABASEPARTNUMBER"); set => Set("DATABASEPARTNUMBER", value); }
            public string DATABASEVERSIONNUMBER { get => Get<string>("DATABASEVERSIONNUMBER"); set => Set("DATABASEVERSIONNUMBER", value); }
            public string PIGMENTID { get => Get<string>("PIGMENTID"); set => Set("PIGMENTID", value); }
            public short R { get => Get<short>("R"); set => Set("R", value); }
            public short G { get => Get<short>("G"); set => Set("G", value); }
            public short B { get => Get<short>("B"); set => Set("B", value); }
        }

        public partial class UNITSDataTable : TypedTable<UNITSRow>
        {
            public UNITSDataTable() : base("UNITS", builder => new UNITSRow(builder),
                Column("UNITID", typeof(Guid)),
                Column("MAJORUNIT", typeof(float)),
                Column("MAJORTITLE", typeof(string), 50),
                Column("MAJORPREFIX", typeof(string), 50),
                Column("MAJORSUFFIX", typeof(string), 50),
                Column("MINORUNIT", typeof(decimal)),
                Column("MINORTITLE", typeof(string), 50),
                Column("MINORPREFIX", typeof(string), 50),
                Column("MINORSUFFIX", typeof(string), 50),
                Column("SUBMINORUNIT", typeof(decimal)),
                Column("SUBMINORTITLE", typeof(string), 50),
                Column("SUBMINORPREFIX", typeof(string), 50),
                Column("SUBMINORSUFFIX", typeof(string), 50),
                Column("SUBSUBMINORUNIT", typeof(decimal)),
                Column("SUBSUBMINORTITLE", typeof(string), 50),
                Column("SUBSUBMINORPREFIX", typeof(string), 50),
                Column("SUBSUBMINORSUFFIX", typeof(string), 50),
                Column("TERMINATIONSTRING", typeof(string), 50))
            {
            }
            public UNITSRow NewUNITSRow() => NewTypedRow();
            public void AddUNITSRow(UNITSRow row) => Rows.Add(row);
        }

        public partial class UNITSRow : TypedRow
        {
            internal UNITSRow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid UNITID { get => Get<Guid>("UNITID"); set => Set("UNITID", value); }
            public float MAJORUNIT { get => Get<float>("MAJORUNIT"); set => Set("MAJORUNIT", value); }
            public string MAJORTITLE { get => Get<string>("MAJORTITLE"); set => Set("MAJORTITLE", value); }
            public string MAJORPREFIX { get => Get<string>("MAJORPREFIX"); set => Set("MAJORPREFIX", value); }
            public string MAJORSUFFIX { get => Get<string>("MAJORSUFFIX"); set => Set("MAJORSUFFIX", value); }
            public decimal MINORUNIT { get => Get<decimal>("MINORUNIT"); set => Set("MINORUNIT", value); }
            public string MINORTITLE { get => Get<string>("MINORTITLE"); set => Set("MINORTITLE", value); }
            public string MINORPREFIX { get => Get<string>("MINORPREFIX"); set => Set("MINORPREFIX", value); }
            public string MINORSUFFIX { get => Get<string>("MINORSUFFIX"); set => Set("MINORSUFFIX", value); }
            public decimal SUBMINORUNIT { get => Get<decimal>("SUBMINORUNIT"); set => Set("SUBMINORUNIT", value); }
            public string SUBMINORTITLE { get => Get<string>("SUBMINORTITLE"); set => Set("SUBMINORTITLE", value); }
            public string SUBMINORPREFIX { get => Get<string>("SUBMINORPREFIX"); set => Set("SUBMINORPREFIX", value); }
            public string SUBMINORSUFFIX { get => Get<string>("SUBMINORSUFFIX"); set => Set("SUBMINORSUFFIX", value); }
            public decimal SUBSUBMINORUNIT { get => Get<decimal>("SUBSUBMINORUNIT"); set => Set("SUBSUBMINORUNIT", value); }
            public string SUBSUBMINORTITLE { get => Get<string>("SUBSUBMINORTITLE"); set => Set("SUBSUBMINORTITLE", value); }
            public string SUBSUBMINORPREFIX { get => Get<string>("SUBSUBMINORPREFIX"); set => Set("SUBSUBMINORPREFIX", value); }
            public string SUBSUBMINORSUFFIX { get => Get<string>("SUBSUBMINORSUFFIX"); set => Set("SUBSUBMINORSUFFIX", value); }
            public string TERMINATIONSTRING { get => Get<string>("TERMINATIONSTRING"); set => Set("TERMINATIONSTRING", value); }
        }

        public partial class REFLECTANCESDataTable : TypedTable<REFLECTANCESRow>
        {
            public REFLECTANCESDataTable() : base("REFLECTANCES", builder => new REFLECTANCESRow(builder),
                Column("ColorID", typeof(Guid)),
                Column("Wavelength", typeof(string), 10),
                Column("Value", typeof(double)),
                Column("Type", typeof(short)))
            {
            }
            public REFLECTANCESRow NewREFLECTANCESRow() => NewTypedRow();
            public void AddREFLECTANCESRow(REFLECTANCESRow row) => Rows.Add(row);
        }

        public partial class REFLECTANCESRow : TypedRow
        {
            internal REFLECTANCESRow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid ColorID { get => Get<Guid>("ColorID"); set => Set("ColorID", value); }
            public string Wavelength { get => Get<string>("Wavelength"); set => Set("Wavelength", value); }
            public double Value { get => Get<double>("Value"); set => Set("Value", value); }
            public short Type { get => Get<short>("Type"); set => Set("Type", value); }
        }

        public partial class GLOSSDataTable : TypedTable<GLOSSRow>
        {
            public GLOSSDataTable() : base("GLOSS", builder => new GLOSSRow(builder),
                Column("ID", typeof(Guid)),
                Column("ColorID", typeof(Guid)),
                Column("GlossAngle", typeof(float)),
                Column("Value", typeof(float)))
            {
            }
            public GLOSSRow NewGLOSSRow() => NewTypedRow();
            public void AddGLOSSRow(GLOSSRow row) => Rows.Add(row);
        }

        public partial class GLOSSRow : TypedRow
        {
            internal GLOSSRow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid ID { get => Get<Guid>("ID"); set => Set("ID", value); }
            public Guid ColorID { get => Get<Guid>("ColorID"); set => Set("ColorID", value); }
            public float GlossAngle { get => Get<float>("GlossAngle"); set => Set("GlossAngle", value); }
            public float Value { get => Get<float>("Value"); set => Set("Value", value); }
            public bool IsGlossAngleNull() => IsNull("GlossAngle");
            public bool IsValueNull() => IsNull("Value");
        }

        public partial class BASE803DataTable : TypedTable<BASE803Row>
        {
            public BASE803DataTable() : base("BASE803", builder => new BASE803Row(builder),
                Column("BASE803ID", typeof(Guid)),
                Column("FORMULAID", typeof(Guid)),
                Column("CALSETID", typeof(int)),
                Column("OVERFILLPERCENT", typeof(float)),
                Column("PREFILLPERCENT", typeof(float)),
                Column("TOPOFFCOLORANTID", typeof(int)),
                Column("WHILECOLORANTID", typeof(int)))
            {
            }
            public BASE803Row NewBASE803Row() => NewTypedRow();
            public void AddBASE803Row(BASE803Row row) => Rows.Add(row);
        }

        public partial class BASE803Row : TypedRow
        {
            internal BASE803Row(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid BASE803ID { get => Get<Guid>("BASE803ID"); set => Set("BASE803ID", value); }
            public Guid FORMULAID { get => Get<Guid>("FORMULAID"); set => Set("FORMULAID", value); }
            public int CALSETID { get => Get<int>("CALSETID"); set => Set("CALSETID", value); }
            public float OVERFILLPERCENT { get => Get<float>("OVERFILLPERCENT"); set => Set("OVERFILLPERCENT", value); }
            public float PREFILLPERCENT { get => Get<float>("PREFILLPERCENT"); set => Set("PREFILLPERCENT", value); }
            public int TOPOFFCOLORANTID { get => Get<int>("TOPOFFCOLORANTID"); set => Set("TOPOFFCOLORANTID", value); }
            public int WHILECOLORANTID { get => Get<int>("WHILECOLORANTID"); set => Set("WHILECOLORANTID", value); }
        }

        public partial class CustomerFormulaViewDataTable : TypedTable<CustomerFormulaViewRow>
        {
            public CustomerFormulaViewDataTable() : base("CustomerFormulaView", builder => new CustomerFormulaViewRow(builder),
                Column("FORMULAID", typeof(Guid)),
                Column("COLORID", typeof(Guid)),
                Column("PRODUCTID", typeof(Guid)),
                Column("FORMULACODE", typeof(string), 50),
                Column("AUTOFORMULACODE", typeof(bool)),
                Column("BASEAMT", typeof(float)),
                Column("JOBDESC", typeof(string), 255),
                Column("COLORDESC", typeof(string), 255),
                Column("NOTES", typeof(string), 255),
                Column("STOREID", typeof(string), 255),
                Column("DATETIME", typeof(DateTime)),
                Column("COLORNAME", typeof(string), 255),
                Column("COLORNUMBER", typeof(string), 255),
                Column("COLORSRC", typeof(string), 255),
                Column("ILLUMINANT", typeof(short)),
                Column("MODE", typeof(string), 50),
                Column("DEFAULTCAN", typeof(string), 50),
                Column("DATABASEPARTNUMBER", typeof(string), 50),
                Column("DATABASEVERSIONNUMBER", typeof(string), 10),
                Column("COLORANTFILE", typeof(string), 255),
                Column("CUSTOMERID", typeof(Guid)),
                Column("R", typeof(short)),
                Column("G", typeof(short)),
                Column("B", typeof(short)),
                Column("SNAPSHOT", typeof(byte[])),
                Column("LASTNAME", typeof(string), 50),
                Column("FIRSTNAME", typeof(string), 50),
                Column("PHONENUMBER", typeof(string), 50),
                Column("UNITID", typeof(Guid)),
                Column("SUPPLIER", typeof(string), 255),
                Column("USETYPE", typeof(string), 255),
                Column("SHEEN", typeof(string), 255),
                Column("PRODLINE", typeof(string), 255),
                Column("BASE", typeof(string), 255),
                Column("CANSIZE", typeof(string), 50),
                Column("BARCODE", typeof(string), 50),
                Column("ALTBASE", typeof(string), 255),
                Column("BASE803ID", typeof(Guid)),
                Column("CALSETID", typeof(int)),
                Column("WHILECOLORANTID", typeof(int)),
                Column("TOPOFFCOLORANTID", typeof(int)),
                Column("OVERFILLPERCENT", typeof(float)),
                Column("PREFILLPERCENT", typeof(float)))
            {
            }
            public CustomerFormulaViewRow NewCustomerFormulaViewRow() => NewTypedRow();
            public void AddCustomerFormulaViewRow(CustomerFormulaViewRow row) => Rows.Add(row);
        }

        public partial class CustomerFormulaViewRow : TypedRow
        {
            internal CustomerFormulaViewRow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid FORMULAID { get => Get<Guid>("FORMULAID"); set => Set("FORMULAID", value); }
            public Guid COLORID { get => Get<Guid>("COLORID"); set => Set("COLORID", value); }
            public Guid PRODUCTID { get => Get<Guid>("PRODUCTID"); set => Set("PRODUCTID", value); }
            public string FORMULACODE { get => Get<string>("FORMULACODE"); set => Set("FORMULACODE", value); }
            public bool AUTOFORMULACODE { get => Get<bool>("AUTOFORMULACODE"); set => Set("AUTOFORMULACODE", value); }
            public float BASEAMT { get => Get<float>("BASEAMT"); set => Set("BASEAMT", value); }
            public string JOBDESC { get => Get<string>("JOBDESC"); set => Set("JOBDESC", value); }
            public string COLORDESC { get => Get<string>("COLORDESC"); set => Set("COLORDESC", value); }
            public string NOTES { get => Get<string>("NOTES"); set => Set("NOTES", value); }
            public string STOREID { get => Get<string>("STOREID"); set => Set("STOREID", value); }
            public DateTime DATETIME { get => Get<DateTime>("DATETIME"); set => Set("DATETIME", value); }
            public string COLORNAME { get => Get<string>("COLORNAME"); set => Set("COLORNAME", value); }
            public string COLORNUMBER { get => Get<string>("COLORNUMBER"); set => Set("COLORNUMBER", value); }
            public string COLORSRC { get => Get<string>("COLORSRC"); set => Set("COLORSRC", value); }
            public short ILLUMINANT { get => Get<short>("ILLUMINANT"); set => Set("ILLUMINANT", value); }
            public string MODE { get => Get<string>("MODE"); set => Set("MODE", value); }
            public string DEFAULTCAN { get => Get<string>("DEFAULTCAN"); set => Set("DEFAULTCAN", value); }
            public string DATABASEPARTNUMBER { get => Get<string>("DATABASEPARTNUMBER"); set => Set("DATABASEPARTNUMBER", value); }
            public string DATABASEVERSIONNUMBER { get => Get<string>("DATABASEVERSIONNUMBER"); set => Set("DATABASEVERSIONNUMBER", value); }
            public string COLORANTFILE { get => Get<string>("COLORANTFILE"); set => Set("COLORANTFILE", value); }
            public Guid CUSTOMERID { get => Get<Guid>("CUSTOMERID"); set => Set("CUSTOMERID", value); }
            public short R { get => Get<short>("R"); set => Set("R", value); }
            public short G { get => Get<short>("G"); set => Set("G", value); }
            public short B { get => Get<short>("B"); set => Set("B", value); }
            public byte[] SNAPSHOT { get => Get<byte[]>("SNAPSHOT"); set => Set("SNAPSHOT", value); }
            public string LASTNAME { get => Get<string>("LASTNAME"); set => Set("LASTNAME", value); }
            public string FIRSTNAME { get => Get<string>("FIRSTNAME"); set => Set("FIRSTNAME", value); }
            public string PHONENUMBER { get => Get<string>("PHONENUMBER"); set => Set("PHONENUMBER", value); }
            public Guid UNITID { get => Get<Guid>("UNITID"); set => Set("UNITID", value); }
            public string SUPPLIER { get => Get<string>("SUPPLIER"); set => Set("SUPPLIER", value); }
            public string USETYPE { get => Get<string>("USETYPE"); set => Set("USETYPE", value); }
            public string SHEEN { get => Get<string>("SHEEN"); set => Set("SHEEN", value); }
            public string PRODLINE { get => Get<string>("PRODLINE"); set => Set("PRODLINE", value); }
            public string BASE { get => Get<string>("BASE"); set => Set("BASE", value); }
            public string CANSIZE { get => Get<string>("CANSIZE"); set => Set("CANSIZE", value); }
            public string BARCODE { get => Get<string>("BARCODE"); set => Set("BARCODE", value); }
            public string ALTBASE { get => Get<string>("ALTBASE"); set => Set("ALTBASE", value); }
            public Guid BASE803ID { get => Get<Guid>("BASE803ID"); set => Set("BASE803ID", value); }
            public int CALSETID { get => Get<int>("CALSETID"); set => Set("CALSETID", value); }
            public int WHILECOLORANTID { get => Get<int>("WHILECOLORANTID"); set => Set("WHILECOLORANTID", value); }
            public int TOPOFFCOLORANTID { get => Get<int>("TOPOFFCOLORANTID"); set => Set("TOPOFFCOLORANTID", value); }
            public float OVERFILLPERCENT { get => Get<float>("OVERFILLPERCENT"); set => Set("OVERFILLPERCENT", value); }
            public float PREFILLPERCENT { get => Get<float>("PREFILLPERCENT"); set => Set("PREFILLPERCENT", value); }
            public bool IsFORMULACODENull() => IsNull("FORMULACODE");
            public bool IsJOBDESCNull() => IsNull("JOBDESC");
            public bool IsCOLORDESCNull() => IsNull("COLORDESC");
            public bool IsNOTESNull() => IsNull("NOTES");
            public bool IsCOLORANTFILENull() => IsNull("COLORANTFILE");
            public bool IsDATABASEPARTNUMBERNull() => IsNull("DATABASEPARTNUMBER");
            public bool IsDATABASEVERSIONNUMBERNull() => IsNull("DATABASEVERSIONNUMBER");
            public bool IsRNull() => IsNull("R");
            public bool IsGNull() => IsNull("G");
            public bool IsBNull() => IsNull("B");
            public bool IsUSETYPENull() => IsNull("USETYPE");
            public bool IsSHEENNull() => IsNull("SHEEN");
            public bool IsPRODLINENull() => IsNull("PRODLINE");
            public bool IsBARCODENull() => IsNull("BARCODE");
            public bool IsALTBASENull() => IsNull("ALTBASE");
            public bool IsBASE803IDNull() => IsNull("BASE803ID");
        }

        public partial class FORMULAWithCustomerIDDataTable : TypedTable<FORMULAWithCustomerIDRow>
        {
            public FORMULAWithCustomerIDDataTable() : base("FORMULAWithCustomerID", builder => new FORMULAWithCustomerIDRow(builder),
                Column("FORMULAID", typeof(Guid)),
                Column("COLORID", typeof(Guid)),
                Column("PRODUCTID", typeof(Guid)),
                Column("FORMULACODE", typeof(string), 50),
                Column("AUTOFORMULACODE", typeof(bool)),
                Column("BASEAMT", typeof(double)),
                Column("JOBDESC", typeof(string), 255),
                Column("COLORDESC", typeof(string), 255),
                Column("NOTES", typeof(string), 255),
                Column("STOREID", typeof(string), 255),
                Column("DATETIME", typeof(DateTime)),
                Column("COLORNAME", typeof(string), 255),
                Column("COLORNUMBER", typeof(string), 255),
                Column("COLORSRC", typeof(string), 255),
                Column("ILLUMINANT", typeof(short)),
                Column("MODE", typeof(string), 50),
                Column("DEFAULTCAN", typeof(string), 50),
                Column("DATABASEPARTNUMBER", typeof(string), 50),
                Column("DATABASEVERSIONNUMBER", typeof(string), 10),
                Column("COLORANTFILE", typeof(string), 255),
                Column("CUSTOMERID", typeof(Guid)))
            {
            }
            public FORMULAWithCustomerIDRow NewFORMULAWithCustomerIDRow() => NewTypedRow();
            public void AddFORMULAWithCustomerIDRow(FORMULAWithCustomerIDRow row) => Rows.Add(row);
        }

        public partial class FORMULAWithCustomerIDRow : TypedRow
        {
            internal FORMULAWithCustomerIDRow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid FORMULAID { get => Get<Guid>("FORMULAID"); set => Set("FORMULAID", value); }
            public Guid COLORID { get => Get<Guid>("COLORID"); set => Set("COLORID", value); }
            public Guid PRODUCTID { get => Get<Guid>("PRODUCTID"); set => Set("PRODUCTID", value); }
            public string FORMULACODE { get => Get<string>("FORMULACODE"); set => Set("FORMULACODE", value); }
            public bool AUTOFORMULACODE { get => Get<bool>("AUTOFORMULACODE"); set => Set("AUTOFORMULACODE", value); }
            public double BASEAMT { get => Get<double>("BASEAMT"); set => Set("BASEAMT", value); }
            public string JOBDESC { get => Get<string>("JOBDESC"); set => Set("JOBDESC", value); }
            public string COLORDESC { get => Get<string>("COLORDESC"); set => Set("COLORDESC", value); }
            public string NOTES { get => Get<string>("NOTES"); set => Set("NOTES", value); }
            public string STOREID { get => Get<string>("STOREID"); set => Set("STOREID", value); }
            public DateTime DATETIME { get => Get<DateTime>("DATETIME"); set => Set("DATETIME", value); }
            public string COLORNAME { get => Get<string>("COLORNAME"); set => Set("COLORNAME", value); }
            public string COLORNUMBER { get => Get<string>("COLORNUMBER"); set => Set("COLORNUMBER", value); }
            public string COLORSRC { get => Get<string>("COLORSRC"); set => Set("COLORSRC", value); }
            public short ILLUMINANT { get => Get<short>("ILLUMINANT"); set => Set("ILLUMINANT", value); }
            public string MODE { get => Get<string>("MODE"); set => Set("MODE", value); }
            public string DEFAULTCAN { get => Get<string>("DEFAULTCAN"); set => Set("DEFAULTCAN", value); }
            public string DATABASEPARTNUMBER { get => Get<string>("DATABASEPARTNUMBER"); set => Set("DATABASEPARTNUMBER", value); }
            public string DATABASEVERSIONNUMBER { get => Get<string>("DATABASEVERSIONNUMBER"); set => Set("DATABASEVERSIONNUMBER", value); }
            public string COLORANTFILE { get => Get<string>("COLORANTFILE"); set => Set("COLORANTFILE", value); }
            public Guid CUSTOMERID { get => Get<Guid>("CUSTOMERID"); set => Set("CUSTOMERID", value); }
        }

        public partial class CanSizeViewDataTable : TypedTable<CanSizeViewRow>
        {
            public CanSizeViewDataTable() : base("CanSizeView", builder => new CanSizeViewRow(builder),
                Column("FORMULAID", typeof(Guid)),
                Column("CANSIZE", typeof(string), 50),
                Column("BASEAMT", typeof(double)),
                Column("BARCODE", typeof(string), 50),
                Column("CanSizeCanSize", typeof(string), 50),
                Column("CanSizeBaseAmt", typeof(double)))
            {
            }
            public CanSizeViewRow NewCanSizeViewRow() => NewTypedRow();
            public void AddCanSizeViewRow(CanSizeViewRow row) => Rows.Add(row);
        }

        public partial class CanSizeViewRow : TypedRow
        {
            internal CanSizeViewRow(DataRowBuilder builder) : base(builder)
            {
            }
            public Guid FORMULAID { get => Get<Guid>("FORMULAID"); set => Set("FORMULAID", value); }
            public string CANSIZE { get => Get<string>("CANSIZE"); set => Set("CANSIZE", value); }
            public double BASEAMT { get => Get<double>("BASEAMT"); set => Set("BASEAMT", value); }
            public string BARCODE { get => Get<string>("BARCODE"); set => Set("BARCODE", value); }
            public string CanSizeCanSize { get => Get<string>("CanSizeCanSize"); set => Set("CanSizeCanSize", value); }
            public double CanSizeBaseAmt { get => Get<double>("CanSizeBaseAmt"); set => Set("CanSizeBaseAmt", value); }
        }
    }
}
