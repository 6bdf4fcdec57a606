/*
 * Typed table adapters for four MelbeZa tables. Each constructor hands the base TypedTableAdapter
 * the connection string from Settings, the table name, a column SelectSql and the row's
 * identifying column names. The query methods pass SQL text followed by alternating parameter
 * names and values to GetData or Execute, so values never go into the SQL text. Reads return typed
 * data tables, and writes return Execute's int.
 */
using System;
using System.Data;

namespace GalsaRio.MelbeZa.MelbeZaDBTableAdapters
{

    public partial class COLORANTCOSTSTableAdapter : TypedTableAdapter<MelbeZaDB.COLORANTCOSTSDataTable>
    {
        /// <summary>
        /// The filtered reads append a WHERE clause straight onto this text, so it must end at the
        /// table name; an ORDER BY here would break them.
        /// </summary>
        private const string SelectSql = "SELECT ColorantID, ColorantSetName, DatabasePartNumber, DatabaseVersionNumber, ColorantCost, IsAvailableForFormulation FROM COLORANTCOSTS";

        /// <summary>
        /// The four names after SelectSql are the same columns that DeleteQuery matches.
        /// </summary>
        public COLORANTCOSTSTableAdapter() : base(Settings.Default.MelbeZaConnectionString1, "COLORANTCOSTS", SelectSql, "ColorantID", "ColorantSetName", "DatabasePartNumber", "DatabaseVersionNumber")
        {
        }

        public MelbeZaDB.COLORANTCOSTSDataTable GetDataByColorantSetName(string colorantSetName)
        {
            return GetData(SelectSql + " WHERE ColorantSetName = @ColorantSetName", "@ColorantSetName", colorantSetName);
        }

        public MelbeZaDB.COLORANTCOSTSDataTable GetDataByPartNumber(string databasePartNumber, string databaseVersionNumber)
        {
            // Both part number and version must match, so one part number with two versions gives
            // separate rows.
            return GetData(SelectSql + " WHERE DatabasePartNumber = @DatabasePartNumber AND DatabaseVersionNumber = @DatabaseVersionNumber",
                "@DatabasePartNumber", databasePartNumber, "@DatabaseVersionNumber", databaseVersionNumber);
        }

        public int UpdateQuery(double colorantCost, string isAvailableForFormulation, string colorantId, string colorantSetName, string databasePartNumber, string databaseVersionNumber)
        {
            // The last condition makes part and version optional. With a non-empty set name, ID
            // and set name alone pick the rows, across every database. With an empty set name,
            // only rows with an empty set name and the given part and version change.
            return Execute("UPDATE COLORANTCOSTS SET ColorantCost = @ColorantCost, IsAvailableForFormulation = @IsAvailableForFormulation" +
                           " WHERE ColorantID = @ColorantID AND ColorantSetName = @ColorantSetName" +
                           " AND (@ColorantSetName <> '' OR (DatabasePartNumber = @DatabasePartNumber AND DatabaseVersionNumber = @DatabaseVersionNumber))",
                "@ColorantCost", colorantCost, "@IsAvailableForFormulation", isAvailableForFormulation, "@ColorantID", colorantId,
                "@ColorantSetName", colorantSetName, "@DatabasePartNumber", databasePartNumber, "@DatabaseVersionNumber", databaseVersionNumber);
        }

        public int UpdateColorantSetNameQuery(string colorantSetName, string colorantId, string databasePartNumber, string databaseVersionNumber)
        {
            // Rows are found by ID, part and version rather than by the current set name, so this
            // sets a name whether or not one is already assigned.
            return Execute("UPDATE COLORANTCOSTS SET ColorantSetName = @ColorantSetName" +
                           " WHERE ColorantID = @ColorantID AND DatabasePartNumber = @DatabasePartNumber AND DatabaseVersionNumber = @DatabaseVersionNumber",
                "@ColorantSetName", colorantSetName, "@ColorantID", colorantId, "@DatabasePartNumber", databasePartNumber, "@DatabaseVersionNumber", databaseVersionNumber);
        }

        public int DeleteQuery(string colorantId, string colorantSetName, string databasePartNumber, string databaseVersionNumber)
        {
            // All four columns must match, unlike UpdateQuery, where part and version count only
            // for an empty set name.
            return Execute("DELETE FROM COLORANTCOSTS WHERE ColorantID = @ColorantID AND ColorantSetName = @ColorantSetName" +
                           " AND DatabasePartNumber = @DatabasePartNumber AND DatabaseVersionNumber = @DatabaseVersionNumber",
                "@ColorantID", colorantId, "@ColorantSetName", colorantSetName, "@DatabasePartNumber", databasePartNumber, "@DatabaseVersionNumber", databaseVersionNumber);
        }
    }

    public partial class COLORANTSETSETTINGSTableAdapter : TypedTableAdapter<MelbeZaDB.COLORANTSETSETTINGSDataTable>
    {
        private const string SelectSql = "SELECT ColorantSetName, CanVolumeUnit, CurrencyCode FROM COLORANTSETSETTINGS";

        public COLORANTSETSETTINGSTableAdapter() : base(Settings.Default.MelbeZaConnectionString1, "COLORANTSETSETTINGS", SelectSql, "ColorantSetName")
        {
        }

        public MelbeZaDB.COLORANTSETSETTINGSDataTable GetDataByColorantSetName(string colorantSetName)
        {
            return GetData(SelectSql + " WHERE ColorantSetName = @ColorantSetName", "@ColorantSetName", colorantSetName);
        }

        public int UpdateQuery(string canVolumeUnit, string currencyCode, string colorantSetName)
        {
            return Execute("UPDATE COLORANTSETSETTINGS SET CanVolumeUnit = @CanVolumeUnit, CurrencyCode = @CurrencyCode WHERE ColorantSetName = @ColorantSetName",
                "@CanVolumeUnit", canVolumeUnit, "@CurrencyCode", currencyCode, "@ColorantSetName", colorantSetName);
        }

        public int InsertQuery(string colorantSetName, string canVolumeUnit, string currencyCode)
        {
            // There is no existence check here. UpdateQuery changes a row only when that set name
            // already exists, so callers choose between the two.
            return Execute("INSERT INTO COLORANTSETSETTINGS (ColorantSetName, CanVolumeUnit, CurrencyCode) VALUES (@ColorantSetName, @CanVolumeUnit, @CurrencyCode)",
                "@ColorantSetName", colorantSetName, "@CanVolumeUnit", canVolumeUnit, "@CurrencyCode", currencyCode);
        }
    }

    public partial class PRICEBANDSTableAdapter : TypedTableAdapter<MelbeZaDB.PRICEBANDSDataTable>
    {
        /// <summary>
        /// Unlike the other adapters, this select is ordered, so bands come back by ascending
        /// BandNum; nothing appends a WHERE clause to it.
        /// </summary>
        private const string SelectSql = "SELECT BandNum, BandId, MaximumPrice FROM PRICEBANDS ORDER BY BandNum";

        public PRICEBANDSTableAdapter() : base(Settings.Default.MelbeZaConnectionString1, "PRICEBANDS", SelectSql, "BandNum")
        {
        }

        public int UpdateQuery(string bandId, double maximumPrice, int bandNum)
        {
            // BandNum identifies the row, and BandId is rewritten like any other value.
            return Execute("UPDATE PRICEBANDS SET BandId = @BandId, MaximumPrice = @MaximumPrice WHERE BandNum = @BandNum",
                "@BandId", bandId, "@MaximumPrice", maximumPrice, "@BandNum", bandNum);
        }
    }

    public partial class COLORHARMONYSETTINGSTableAdapter : TypedTableAdapter<MelbeZaDB.COLORHARMONYSETTINGSDataTable>
    {
        private const string SelectSql = "SELECT ColorHarmonyName, IsEnabled FROM COLORHARMONYSETTINGS";

        public COLORHARMONYSETTINGSTableAdapter() : base(Settings.Default.MelbeZaConnectionString1, "COLORHARMONYSETTINGS", SelectSql, "ColorHarmonyName")
        {
        }

        public MelbeZaDB.COLORHARMONYSETTINGSDataTable GetDisabledHarmonies()
        {
            // Enabled state is stored as a string, and only rows holding exactly "N" count as
            // disabled. UpdateQuery must write that same marker for a harmony to show up here.
            return GetData(SelectSql + " WHERE IsEnabled = @IsEnabled", "@IsEnabled", "N");
        }

        public int UpdateQuery(string isEnabled, string colorHarmonyName)
        {
            return Execute("UPDATE COLORHARMONYSETTINGS SET IsEnabled = @IsEnabled WHERE ColorHarmonyName = @ColorHarmonyName",
                "@IsEnabled", isEnabled, "@ColorHarmonyName", colorHarmonyName);
        }
    }
}
