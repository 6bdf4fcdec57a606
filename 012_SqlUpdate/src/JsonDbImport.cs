using System;
using System.IO;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using Ionic.Zip;
using Newtonsoft.Json;
using RaimaNet.Dao;
using static SqlUpdate.UpdateDb;
using SoldaTix;
using SoldaTix.Fandeck;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.MelbeZa;
using GalsaRio.PaintLine;
using DatabaseUtility = SoldaTix.DatabaseUtils.DatabaseUtility;

namespace SqlUpdate
{
    /// <summary>
    /// Builds SQL databases from password-protected JSON exports stored in the database's own
    /// folder: fb.json.zip, fd.json.zip and pl.json.zip.
    /// </summary>
    public class JsonDbImport
    {
        /// <summary>
        /// The formulabook is created in database.Path first and only then attached to SQL Server,
        /// so the mdf exists before AttachDatabase runs. The Create overload used here deletes any
        /// existing database first.
        /// </summary>
        public static void ConvertFormulabookJsonToSQL(IDatabase database)
        {
            MelbezaDatabaseConverterData deserializedData = DeserializeMRDCDataJson(System.IO.Path.Combine(database.Path, "fb.json.zip"));
            IDaoFactory daoFactory = new DaoFactory(new FandeckColorFactory(new ColorLib(), new ColorMath(), EColorMath16Illuminant.D50), new DefaultFormulaRoundingSettings(), EApplicationType.WB, EFormulaBookSchema.Schema2, new Cancelable(), null);
            SqlCreate sqlCreate = new SqlCreate(database.Path, daoFactory, false);
            sqlCreate.Create(deserializedData, false, EApplicationType.WB);
            string mdfFileName = database.Type.GetMDFFileName();
            DatabaseUtility.AttachDatabase(database.Name, mdfFileName, database.GetSqlServerConnectionString(EApplicationType.WB));
        }

        public static void ConvertFandeckJsonToSQL(IDatabase database)
        {
            var fandeck = DeserializeFandeckJson(System.IO.Path.Combine(database.Path, "fd.json.zip"));
            var fandeckDao = new DaoFactory(new FandeckColorFactory(new ColorLib(), new ColorMath(), EColorMath16Illuminant.D50), new DefaultFormulaRoundingSettings(), EApplicationType.WB, EFormulaBookSchema.Schema2, new Cancelable(), null).CreateDualGeometryFandeckDao();
            // The fandeck must exist before its colors can be added.
            fandeckDao.CreateFandeck(database.Path, database.Name, database.Part, database.Version);
            fandeckDao.AddFandeckColors(database.Path, fandeck, null);
        }

        public static void ConvertPaintlineJsonToSQL(IDatabase database)
        {
            MelbezaDatabaseConverterData deserializedData = DeserializeMRDCDataJson(System.IO.Path.Combine(database.Path, "pl.json.zip"));

            var factory = new PaintLineFactory(new EvreRo.Dao.NameDatBuilder(), SoldaTix.EApplicationType.WB, new MelbezaDatabaseWriterFactory());
            // Delimiter settings and the include flags come from the export, not from the database
            // passed in.
            IDatabase newDatabase = factory.CreateDatabase(database.Name, database.Part, database.Version, deserializedData.DelimiterSettings, database.Path);
            factory.PopulateDatabase(newDatabase, deserializedData, deserializedData.IncludeColorantData, deserializedData.IncludeFormulasForLookup);
        }

        public static MelbezaDatabaseConverterData DeserializeMRDCDataJson(string jsonPath)
        {
            using (var zip = ZipFile.Read(jsonPath))
            {
                // The password is set before OpenReader so the entry can be decrypted.
                zip.Password = "ZIP_PASSWORD_PLACEHOLDER";
                // Only the first entry is read; an empty archive makes First throw
                // InvalidOperationException.
                using (StreamReader streamReader = new StreamReader(zip.Entries.First().OpenReader()))
                {
                    using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
                    {
                        JsonSerializer jsonSerializer = JsonSerializer.Create(new JsonSerializerSettings()
                        {
                            TypeNameHandling = TypeNameHandling.Auto
                        });

                        return jsonSerializer.Deserialize<MelbezaDatabaseConverterData>(jsonTextReader);
                    }
                }
            }
        }

        /// <summary>
        /// Same layout as DeserializeMRDCDataJson, but the single entry holds a list of fandeck
        /// colors.
        /// </summary>
        public static System.Collections.Generic.List<FandeckColor> DeserializeFandeckJson(string jsonPath)
        {
            using (var zip = ZipFile.Read(jsonPath))
            {
                zip.Password = "ZIP_PASSWORD_PLACEHOLDER";
                using (StreamReader streamReader = new StreamReader(zip.Entries.First().OpenReader()))
                {
                    using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
                    {
                        JsonSerializer jsonSerializer = JsonSerializer.Create(new JsonSerializerSettings()
                        {
                            TypeNameHandling = TypeNameHandling.Auto
                        });

                        return jsonSerializer.Deserialize<System.Collections.Generic.List<FandeckColor>>(jsonTextReader);
                    }
                }
            }
        }
    }
}
