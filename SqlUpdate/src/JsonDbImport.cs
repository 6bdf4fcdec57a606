/*
 * Imports databases stored as zipped JSON into SQL Server form. Each Convert method reads a fixed
 * file name from the database folder: fb.json.zip for formula books, fd.json.zip for fandecks and
 * pl.json.zip for paint lines. It deserializes the first zip entry with the shared settings and
 * hands the result to the matching writer: SqlCreate followed by attaching the MDF, the
 * dual-geometry fandeck DAO, or the paint line factory. Every type named inside the JSON passes
 * through a binder that rejects anything outside an allowed set.
 */
using System;
using System.IO;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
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
    public class JsonDbImport
    {
        // Both JSON databases name their types (TypeNameHandling.Auto); only the project's own
        // types and plain framework values are read.
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new KnownTypesBinder()
        };

        /// <summary>
        /// Formula books are built with a DaoFactory fixed to D50, the WB application type and
        /// schema Version2. SqlCreate runs with isCrawler false, so no schema-current check
        /// applies, and the MDF named by the database type is then attached under database.Name.
        /// </summary>
        public static void ConvertFormulabookJsonToSQL(IDatabase database)
        {
            MelbezaDatabaseConverterData deserializedData = DeserializeMRDCDataJson(System.IO.Path.Combine(database.Path, "fb.json.zip"));
            IDaoFactory daoFactory = new DaoFactory(new FandeckColorFactory(new ColorLib(), new ColorMath(), EColorMath16Illuminant.D50), new DefaultFormulaRoundingSettings(), EApplicationType.WB, EFormulaBookSchema.Version2, new Cancelable(), null);
            SqlCreate sqlCreate = new SqlCreate(database.Path, daoFactory, false);
            sqlCreate.Create(deserializedData, false, EApplicationType.WB);
            string mdfFileName = database.Type.GetMDFFileName();
            DatabaseUtility.AttachDatabase(database.Name, mdfFileName, database.GetSqlServerConnectionString(EApplicationType.WB));
        }

        /// <summary>
        /// The fandeck is created first so that AddFandeckColors has a target; the colors come
        /// straight from the deserialized list.
        /// </summary>
        public static void ConvertFandeckJsonToSQL(IDatabase database)
        {
            var fandeck = DeserializeFandeckJson(System.IO.Path.Combine(database.Path, "fd.json.zip"));
            var fandeckDao = new DaoFactory(new FandeckColorFactory(new ColorLib(), new ColorMath(), EColorMath16Illuminant.D50), new DefaultFormulaRoundingSettings(), EApplicationType.WB, EFormulaBookSchema.Version2, new Cancelable(), null).CreateDualGeometryFandeckDao();
            fandeckDao.CreateFandeck(database.Path, database.Name, database.Part, database.Version);
            fandeckDao.AddFandeckColors(database.Path, fandeck, null);
        }

        /// <summary>
        /// The paint line is rebuilt as a new database from the stored delimiter settings. It is
        /// then filled, and the JSON itself decides whether colorant data and lookup formulas are
        /// included.
        /// </summary>
        public static void ConvertPaintlineJsonToSQL(IDatabase database)
        {
            MelbezaDatabaseConverterData deserializedData = DeserializeMRDCDataJson(System.IO.Path.Combine(database.Path, "pl.json.zip"));

            var factory = new PaintLineFactory(new EvreRo.Dao.NameDatBuilder(), SoldaTix.EApplicationType.WB, new MelbezaDatabaseWriterFactory());
            IDatabase newDatabase = factory.CreateDatabase(database.Name, database.Part, database.Version, deserializedData.DelimiterSettings, database.Path);
            factory.PopulateDatabase(newDatabase, deserializedData, deserializedData.IncludeColorantData, deserializedData.IncludeFormulasForLookup);
        }

        /// <summary>
        /// Only the first zip entry is read, and the password is set before OpenReader so that
        /// entry can be decrypted. The readers are disposed inner to outer once deserialization
        /// returns.
        /// </summary>
        public static MelbezaDatabaseConverterData DeserializeMRDCDataJson(string jsonPath)
        {
            using (var zip = ZipFile.Read(jsonPath))
            {
                zip.Password = "ZIP_PASSWORD_PLACEHOLDER";
                using (StreamReader streamReader = new StreamReader(zip.Entries.First().OpenReader()))
                {
                    using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
                    {
                        JsonSerializer jsonSerializer = JsonSerializer.Create(JsonSettings);

                        return jsonSerializer.Deserialize<MelbezaDatabaseConverterData>(jsonTextReader);
                    }
                }
            }
        }

        /// <summary>
        /// Same reading path as DeserializeMRDCDataJson, but the JSON root is a list of
        /// FandeckColor.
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
                        JsonSerializer jsonSerializer = JsonSerializer.Create(JsonSettings);

                        return jsonSerializer.Deserialize<System.Collections.Generic.List<FandeckColor>>(jsonTextReader);
                    }
                }
            }
        }

        private class KnownTypesBinder : DefaultSerializationBinder
        {
            /// <summary>
            /// The default binder resolves the type first. The name is then rejected with
            /// JsonSerializationException unless IsAllowed accepts it, which stops deserialization.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = base.BindToType(assemblyName, typeName);
                if (!IsAllowed(type))
                    throw new JsonSerializationException("Type is not allowed: " + typeName);
                return type;
            }

            /// <summary>
            /// Checks recurse: arrays by their element type, generics by every type argument, then
            /// the type itself. For List&lt;FandeckColor&gt;, FandeckColor passes through its
            /// assembly, and List&lt;&gt; passes as a core-library type in
            /// System.Collections.Generic. Core-library value types pass, but other core-library
            /// reference types do not.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowed))
                    return false;
                if (type.IsPrimitive || type.IsEnum || type == typeof(string))
                    return true;
                if (type.Assembly == typeof(object).Assembly && (type.IsValueType || type.Namespace == "System.Collections.Generic"))
                    return true;
                return type.Assembly == typeof(MelbezaDatabaseConverterData).Assembly
                    || type.Assembly == typeof(FandeckColor).Assembly
                    || type.Assembly == typeof(IDatabase).Assembly;
            }
        }
    }
}
