/*
 * Creates the formula writers for database schema versions 1 and 2, and returns the SQL scripts
 * stored as project resources for creating those databases, creating the MelbeZa database and
 * dropping tables.
 */
using SoldaTix.Utility;
using GalsaRio.Properties;

namespace GalsaRio.MelbeZa
{
	public class MelbezaDatabaseWriterFactory
	{
		public IFormulaSqlAdder CreateVersion1DatabaseWriter(string connectionString)
		{
			return new FormulaSqlAdder(connectionString);
		}

		public IFormulaSqlAdderSchema2 CreateVersion2DatabaseWriter(string connectionString)
		{
			return new FormulaSqlAdderVersion2(connectionString);
		}

		public string GetCreateSqlDatabaseVersion1Script()
		{
			return Resources.CreateSql;
		}

		public string GetCreateSqlDatabaseVersion2Script()
		{
			return Resources.CreateSql2;
		}

		public string GetCreateMelbezaSqlDatabaseScript()
		{
			return Resources.CreateMelbezaSqlDatabase;
		}

		public string GetDropTablesSqlScript()
		{
			return Resources.DropTablesSql;
		}

		/// <summary>
		/// This overload passes the progress-percent and busy-text callbacks on to the version 2
		/// writer.
		/// </summary>
		public IFormulaSqlAdderSchema2 CreateVersion2DatabaseWriter(string connectionString,
			GenericEventWithIntHandler onSaveProgressPercentChanged, GenericEventWithStringHandler onBusyTextChanged)
		{
			return new FormulaSqlAdderVersion2(connectionString, onSaveProgressPercentChanged, onBusyTextChanged);
		}
	}
}
