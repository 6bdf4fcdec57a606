/*
 * Reads and writes colorant costs, colorant set settings, price bands and colour harmony switches
 * in the MelbeZa SQL database, and prunes formula book, colour and product line rows. Every method
 * points a new table adapter or SqlConnection at one connection string, which is read once and
 * cached in a static field, so all instances share it. Three upserts follow one pattern: a private
 * count(*) check decides between adding a row to the instance's typed data set and pushing it with
 * Update, or running an update query. Most public methods log and swallow database errors,
 * returning an empty list, null or true instead of throwing. Several of them raise
 * MelbezaSettingsUpdated so that listeners learn of changed settings.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SoldaTix;
using SoldaTix.Utility;
using GalsaRio.MelbeZa.FormulaBookDataSetTableAdapters;
using GalsaRio.MelbeZa.MelbeZaDBTableAdapters;

namespace GalsaRio.MelbeZa
{
	/// <summary>
	/// Holds one colorant set's can volume unit and currency code as read from or written to the
	/// settings table; none of the methods here reads or sets Volume.
	/// </summary>
	[Serializable]
	public class ColorantSetSettings
	{
		public string ColorantSetName { get; set; }
		public string CanVolumeUnit { get; set; }
		public string CurrencyCode { get; set; }
		public double Volume { get; set; }
	}

	public class MelbeZaDao : IMelbeZaDao
	{
		#region data fields

		private static readonly ILog Log = LogManager.GetLogger(typeof(MelbeZaDao));
		/// <summary>
		/// Per-instance typed data set that serves as a staging area: new rows are built against
		/// its tables even when they are never added, and only the insert branches add them before
		/// calling Update.
		/// </summary>
		private readonly MelbeZaDB _melbeZaDB = new MelbeZaDB();
		/// <summary>
		/// SqlCommand.CommandTimeout counts seconds, so 10000 gives the commands that set it almost
		/// three hours.
		/// </summary>
		private const int DefaultTimeout = 10000;
		private static string _connectionString;

		#endregion

		#region properties

		/// <summary>
		/// Only a null field triggers the fetch, so after the first call every instance reuses the
		/// same string.
		/// </summary>
		private static string ConnectionString => _connectionString ?? (_connectionString = SqlConnectionProvider.GetConnectionStringForMelbezaDatabase());

		#endregion

		#region public methods

		#region Melbeza ColorantCost table

		/// <summary>
		/// Upserts one colorant's cost and availability, storing availability as the text 'Y' or
		/// 'N'. The existence check opens its own connection before the adapter writes anything.
		/// Failures are only logged, so callers cannot tell from this method whether the write took
		/// place.
		/// </summary>
		public void UpdateColorant(DisplayPigment colorant)
		{
			MelbeZaDB.COLORANTCOSTSRow colorantCostsRow = _melbeZaDB.COLORANTCOSTS.NewCOLORANTCOSTSRow();
			colorantCostsRow.ColorantID = colorant.PigmentName;
			colorantCostsRow.ColorantSetName = colorant.ColorantSetName;
			colorantCostsRow.DatabasePartNumber = colorant.DatabasePart;
			colorantCostsRow.DatabaseVersionNumber = colorant.DatabaseVersion;
			colorantCostsRow.ColorantCost = colorant.PigmentCost;
			string isAvail = colorant.IsAvailableForFormulation ? 'Y'.ToString() : 'N'.ToString();
			colorantCostsRow.IsAvailableForFormulation = isAvail;

			try
			{
				using (var cTa = new COLORANTCOSTSTableAdapter())
				{
					cTa.Connection.ConnectionString = ConnectionString;
					// The check also returns false on a database error, so a failed check sends
					// the colorant down the insert path.
					if (!DoesCostExistForColorant(colorant.PigmentName, colorant.ColorantSetName, colorant.DatabasePart, colorant.DatabaseVersion))
					{
						// The row goes into the shared _melbeZaDB table, and Update pushes every
						// pending change in that data set, not just this row.
						_melbeZaDB.COLORANTCOSTS.AddCOLORANTCOSTSRow(colorantCostsRow);
						cTa.Update(_melbeZaDB);
					}
					else
					{
						// With a set name the update matches by ID and set name, as the check does;
						// with none, by ID, part and version among rows that have no set name.
						cTa.UpdateQuery(colorant.PigmentCost, isAvail, colorant.PigmentName, colorant.ColorantSetName, colorant.DatabasePart, colorant.DatabaseVersion);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warn("Unable to update colorant cost table.", ex);
			}

			// Raised even if the database write failed, because the exception above is only
			// logged.
			MelbezaSettingsUpdated?.Invoke("Colorant", colorant);
		}

		/// <summary>
		/// Gives a colorant row that has no set name the set name colorantSetName. If the target
		/// set already has a row for this colorant ID, DeleteQuery is called with an empty set name
		/// plus the colorant's part and version, and false is returned. Otherwise the name is
		/// written and true is returned, which also happens when an exception was logged.
		/// </summary>
		public bool UpdateColorantSetName(DisplayPigment displayPigment, string colorantSetName)
		{
			try
			{
				// With a non-empty set name the check matches on ID and set name only, so part and
				// version play no part in this decision.
				if (DoesCostExistForColorant(displayPigment.PigmentName, colorantSetName,
					displayPigment.DatabasePart, displayPigment.DatabaseVersion))
				{
					using (var cta = new COLORANTCOSTSTableAdapter())
					{
						cta.Connection.ConnectionString = ConnectionString;
						cta.DeleteQuery(displayPigment.PigmentName, "", displayPigment.DatabasePart,
							displayPigment.DatabaseVersion);
					}
					return false;
				}
				using (var cta = new COLORANTCOSTSTableAdapter())
				{
					cta.Connection.ConnectionString = ConnectionString;
					cta.UpdateColorantSetNameQuery(colorantSetName, displayPigment.PigmentName,
						displayPigment.DatabasePart, displayPigment.DatabaseVersion);
				}
			}
			catch (Exception ex)
			{
				Log.Warn(nameof(UpdateColorantSetName), ex);
			}
			return true;
		}

		/// <summary>
		/// Counts COLORANTCOSTS rows for one colorant. A non-empty set name matches on ID plus set
		/// name; a null or empty one matches on ID, part and version instead, and a null version is
		/// compared as an empty string. Any error is logged and reported as false, which callers
		/// treat as not found.
		/// </summary>
		private static bool DoesCostExistForColorant(string colorantId, string colorantSetName, string databasePartNumber, string databaseVersion)
		{
			if (databaseVersion == null)
			{
				databaseVersion = "";
			}
			using (SqlConnection connection = new SqlConnection(ConnectionString))
			{
				try
				{
					connection.Open();
					SqlCommand cmd;
					if (!String.IsNullOrEmpty(colorantSetName))
					{
						cmd = new SqlCommand("Select count(*) from COLORANTCOSTS where ColorantID = @ColorantID and ColorantSetName = @ColorantSetName", connection);
						cmd.Parameters.AddWithValue("ColorantID", colorantId);
						cmd.Parameters.AddWithValue("ColorantSetName", colorantSetName);
					}
					else
					{
						cmd = new SqlCommand("Select count(*) from COLORANTCOSTS where ColorantID = @ColorantID and DatabasePartNumber = @DatabasePartNumber and DatabaseVersionNumber = @DatabaseVersionNumber", connection);
						cmd.Parameters.AddWithValue("ColorantID", colorantId);
						cmd.Parameters.AddWithValue("DatabasePartNumber", databasePartNumber);
						cmd.Parameters.AddWithValue("DatabaseVersionNumber", databaseVersion);
					}
					// count(*) yields an SQL int, so the boxed result unboxes directly to int.
					int count = (int)cmd.ExecuteScalar();
					return (count > 0);
				}
				catch (Exception ex)
				{
					Log.Warn($"{nameof(DoesCostExistForColorant)}. [{ex.Message}]");
					return false;
				}
			}
		}

		/// <summary>
		/// The list is updated in place using one lookup keyed on the first item's set name, part
		/// and version. The method returns false only when that lookup failed. An empty list
		/// returns true and is left unchanged, and items with no matching name keep their current
		/// values.
		/// </summary>
		public bool GetColorantCosts(List<DisplayPigment> colorantList)
		{
			/*
				Purpose:
					To update given colorantlist with colorant costs and isavailabeForFormulation
				Limitation:
					All colorants in the colorantList should belong to the single specified colorantset uniquely
			*/
			if (colorantList.Count > 0)
			{
				List<DisplayPigment> colorants = GetColorants(colorantList[0].ColorantSetName, colorantList[0].DatabasePart, colorantList[0].DatabaseVersion);
				if (colorants == null)
				{
					return false;
				}
				foreach (DisplayPigment dispClrnt in colorantList)
				{
					var dispClrt = dispClrnt;
					// Names are matched exactly and case-sensitively; if the looked-up set repeats
					// a name, the first row wins.
					var matchingColorants =  colorants.Where(colorantSet => colorantSet.PigmentName.Equals(dispClrt.PigmentName));
					if (matchingColorants.Count() > 0)
					{
						dispClrnt.PigmentCost = matchingColorants.First().PigmentCost;
						dispClrnt.IsAvailableForFormulation = matchingColorants.First().IsAvailableForFormulation;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Reads every COLORANTCOSTS row with all its identifying columns. Availability reads as
		/// true for 'Y' or an empty string, and false for any other value. On failure it returns an
		/// empty list, while the two read methods below return null instead.
		/// </summary>
		public List<DisplayPigment> GetColorantCosts()
		{
			var colorants = new List<DisplayPigment>();

			try
			{
				using (var colorantTableAdapter = new COLORANTCOSTSTableAdapter())
				{
					colorantTableAdapter.Connection.ConnectionString = ConnectionString;
					MelbeZaDB.COLORANTCOSTSDataTable colorantData = colorantTableAdapter.GetData();
					colorants.AddRange(from MelbeZaDB.COLORANTCOSTSRow colorantRow in colorantData
										select new DisplayPigment
										{
											PigmentName = colorantRow.ColorantID,
											PigmentCost = colorantRow.ColorantCost,
											IsAvailableForFormulation = colorantRow.IsAvailableForFormulation.Equals("Y") || string.IsNullOrEmpty(colorantRow.IsAvailableForFormulation),
											ColorantSetName = colorantRow.ColorantSetName,
											DatabasePart = colorantRow.DatabasePartNumber,
											DatabaseVersion = colorantRow.DatabaseVersionNumber
										});
				}
			}
			catch (Exception ex)
			{
				Log.Warn($"{nameof(GetColorantCosts)}. [{ex.Message}]");
				return new List<DisplayPigment>();
			}
			return colorants;
		}

		/// <summary>
		/// Uses the same mapping as GetColorantCosts, but asks the adapter for rows by an empty set
		/// name. It returns null on failure, so a caller can tell a failed read from an empty
		/// result.
		/// </summary>
		public List<DisplayPigment> GetColorantCostsWithoutColorantSetName()
		{
			var colorants = new List<DisplayPigment>();
			try
			{
				using (var colorantTableAdapter = new COLORANTCOSTSTableAdapter())
				{
					colorantTableAdapter.Connection.ConnectionString = ConnectionString;
					MelbeZaDB.COLORANTCOSTSDataTable colorantData = colorantTableAdapter.GetDataByColorantSetName("");
					colorants.AddRange(from MelbeZaDB.COLORANTCOSTSRow colorantRow in colorantData
											select new DisplayPigment
											{
												PigmentName = colorantRow.ColorantID,
												PigmentCost = colorantRow.ColorantCost,
												ColorantSetName = colorantRow.ColorantSetName,
												DatabasePart = colorantRow.DatabasePartNumber,
												DatabaseVersion = colorantRow.DatabaseVersionNumber,
												IsAvailableForFormulation = colorantRow.IsAvailableForFormulation.Equals("Y") || string.IsNullOrEmpty(colorantRow.IsAvailableForFormulation)
											});
				}
			}
			catch (Exception ex)
			{
				Log.Warn($"{nameof(GetColorantCostsWithoutColorantSetName)}. [{ex.Message}]");
				return null;
			}
			return colorants;
		}

		/// <summary>
		/// Loads cost rows for one set or, when the set name is null or empty, for one part and
		/// version, with a null version passed as an empty string. Only name, cost and availability
		/// are copied, so set, part and version on the results keep their defaults. Null on failure
		/// is what makes GetColorantCosts(List) return false.
		/// </summary>
		public List<DisplayPigment> GetColorants(string colorantSetName, string databasePartNumber, string databaseVersion)
		{
			if (databaseVersion == null)
			{
				databaseVersion = "";
			}
			var colorants = new List<DisplayPigment>();
			try
			{
				using (var colorantTableAdapter = new COLORANTCOSTSTableAdapter())
				{
					colorantTableAdapter.Connection.ConnectionString = ConnectionString;
					MelbeZaDB.COLORANTCOSTSDataTable colorantData = (!string.IsNullOrEmpty(colorantSetName))
						? colorantTableAdapter.GetDataByColorantSetName(colorantSetName)
						: colorantTableAdapter.GetDataByPartNumber(databasePartNumber, databaseVersion);
					colorants.AddRange(from MelbeZaDB.COLORANTCOSTSRow colorantRow in colorantData
											select new DisplayPigment
											{
												PigmentName = colorantRow.ColorantID,
												PigmentCost = colorantRow.ColorantCost,
												IsAvailableForFormulation = colorantRow.IsAvailableForFormulation.Equals("Y") || string.IsNullOrEmpty(colorantRow.IsAvailableForFormulation)
											});
				}
			}
			catch (Exception ex)
			{
				Log.Warn($"Unable to retrieve colorants. [{ex.Message}]");
				return null;
			}

			return colorants;
		}

		#endregion

		#region Melbeza ColorantSetSettings Table

		/// <summary>
		/// Always returns a settings object. When the set has no row or the read fails, the object
		/// keeps the requested name with empty unit and currency strings. When several rows match,
		/// only the first is used.
		/// </summary>
		public ColorantSetSettings GetColorantSetSettings(string colorantSetName)
		{
			var colorantSetSetting = new ColorantSetSettings {ColorantSetName = colorantSetName, CanVolumeUnit = "", CurrencyCode = ""};

			try
			{
				using (var colorantSetSettingTableAdapter = new COLORANTSETSETTINGSTableAdapter())
				{
					colorantSetSettingTableAdapter.Connection.ConnectionString = ConnectionString;
					MelbeZaDB.COLORANTSETSETTINGSDataTable colorantSetData = colorantSetSettingTableAdapter.GetDataByColorantSetName(colorantSetName);
					MelbeZaDB.COLORANTSETSETTINGSRow colorantSetRow = colorantSetData.Count > 0 ? colorantSetData.First() : null;

					if (colorantSetRow == null)
					{
						return colorantSetSetting;
					}

					colorantSetSetting.CanVolumeUnit = colorantSetRow.CanVolumeUnit;
					colorantSetSetting.CurrencyCode = colorantSetRow.CurrencyCode;
				}
			}
			catch (Exception ex)
			{
				Log.Warn("Unable to retrieve colorant settings.", ex);
			}

			return colorantSetSetting;
		}

		/// <summary>
		/// Lists the settings of every colorant set. An empty table throws inside the try, so it
		/// ends the same way as a database error: logged, with an empty list returned.
		/// </summary>
		public List<ColorantSetSettings> GetColorantSettings()
		{
			var colorantSetSettings = new List<ColorantSetSettings>();
			try
			{
				using (var colorantSetSettingTableAdapter = new COLORANTSETSETTINGSTableAdapter())
				{
					colorantSetSettingTableAdapter.Connection.ConnectionString = ConnectionString;
					MelbeZaDB.COLORANTSETSETTINGSDataTable colorantSetData = colorantSetSettingTableAdapter.GetData();
					MelbeZaDB.COLORANTSETSETTINGSRow colorantSetRow = colorantSetData.Count > 0 ? colorantSetData.FirstOrDefault() : null;

					if (colorantSetRow == null)
					{
						throw new ApplicationException("No Colorant Set Settings exist");
					}
					colorantSetSettings.AddRange(from MelbeZaDB.COLORANTSETSETTINGSRow colorantSet in colorantSetData
													select new ColorantSetSettings
													{
														ColorantSetName = colorantSet.ColorantSetName,
														CanVolumeUnit = colorantSet.CanVolumeUnit,
														CurrencyCode = colorantSet.CurrencyCode
													});
				}
			}
			catch (Exception ex)
			{
				Log.Warn($"Unable to retrieve color set settings from melbeza database. [{ex.Message}]");
				return new List<ColorantSetSettings>();
			}

			return colorantSetSettings;
		}

		/// <summary>
		/// Handlers get a kind label and the changed object. The label is "Colorant" with the
		/// pigment, the ColorantSetSettings or PriceBand type name with that object, or
		/// "ColorHarmonySettings" with the new data row. Handlers run on the calling thread, after
		/// the write for colorants and before it for the other three.
		/// </summary>
		public event Action<string, object> MelbezaSettingsUpdated;

		/// <summary>
		/// Upserts by trying the update first: zero affected rows means no row exists for that set
		/// name, so InsertQuery adds one. True is returned even when the database could not be
		/// reached.
		/// </summary>
		public bool UpdateColorantSetSetting(ColorantSetSettings colorantSetSettings)
		{
			MelbezaSettingsUpdated?.Invoke(nameof(ColorantSetSettings), colorantSetSettings);

			try
			{
				using (var colorantSetSettingTableAdapter = new COLORANTSETSETTINGSTableAdapter())
				{
					colorantSetSettingTableAdapter.Connection.ConnectionString = ConnectionString;
					if (colorantSetSettingTableAdapter.UpdateQuery(colorantSetSettings.CanVolumeUnit, colorantSetSettings.CurrencyCode, colorantSetSettings.ColorantSetName) == 0)
					{
						colorantSetSettingTableAdapter.InsertQuery(colorantSetSettings.ColorantSetName, colorantSetSettings.CanVolumeUnit, colorantSetSettings.CurrencyCode);
					}
				}
			}
			catch (Exception)
			{
				Log.Warn("Can't find melbeza database.");
			}
			return true;
		}

		#endregion

		#region Melbeza PriceBands Table

		/// <summary>
		/// Maps every PRICEBANDS row to a PriceBand and returns an empty list on failure.
		/// </summary>
		public List <PriceBand> GetPriceBands()
		{
			var priceBands = new List<PriceBand>();
			try
			{
				using (var priceBandTableAdapter = new PRICEBANDSTableAdapter())
				{
					priceBandTableAdapter.Connection.ConnectionString = ConnectionString;
					MelbeZaDB.PRICEBANDSDataTable priceBandData = priceBandTableAdapter.GetData();
					priceBands.AddRange(from MelbeZaDB.PRICEBANDSRow priceBandRow in priceBandData
										select new PriceBand(priceBandRow.BandNum, priceBandRow.BandId, priceBandRow.MaximumPrice));
				}
			}
			catch (Exception ex)
			{
				Log.Warn($"Unable to retrieve price bands from melbeza database. [{ex.Message}]");
				return new List<PriceBand>();
			}
			return priceBands;
		}

		/// <summary>
		/// Counts rows with the given band number; a database error reads as not found.
		/// </summary>
		private static bool DoesPriceBandExist(int bandNum)
		{
			using (SqlConnection connection = new SqlConnection(ConnectionString))
			{
				try
				{
					connection.Open();
					var cmd = new SqlCommand("Select count(*) from PRICEBANDS where BandNum = @BandNum", connection);
					cmd.Parameters.AddWithValue("BandNum", bandNum);
					var count = (int)cmd.ExecuteScalar();
					return (count > 0);
				}
				catch (Exception ex)
				{
					Log.Warn($"{nameof(DoesPriceBandExist)}. [{ex.Message}]");
					return false;
				}
			}
		}

		/// <summary>
		/// Upserts one price band keyed by BandNum. A null band returns false without raising the
		/// event. Any other input returns true, even when the write failed and was only logged.
		/// </summary>
		public bool UpdatePriceBand(PriceBand priceBand)
		{
			if (priceBand == null)
			{
				return false;
			}

			MelbezaSettingsUpdated?.Invoke(nameof(PriceBand), priceBand);

			MelbeZaDB.PRICEBANDSRow priceBandRow = _melbeZaDB.PRICEBANDS.NewPRICEBANDSRow();
			priceBandRow.BandNum = priceBand.BandNum;
			priceBandRow.BandId = priceBand.BandId;
			priceBandRow.MaximumPrice = priceBand.MaximumPrice;

			try
			{
				using (var priceBandsTa = new PRICEBANDSTableAdapter())
				{
					priceBandsTa.Connection.ConnectionString = ConnectionString;
					// A failed existence check also leads to the insert branch.
					if (!DoesPriceBandExist(priceBand.BandNum))
					{
						_melbeZaDB.PRICEBANDS.AddPRICEBANDSRow(priceBandRow);
						priceBandsTa.Update(_melbeZaDB);
					}
					else
					{
						priceBandsTa.UpdateQuery(priceBand.BandId, priceBand.MaximumPrice, priceBand.BandNum);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warn("Unable to update PRICEBANDS table.", ex);
			}
			return true;
		}

		#endregion

		/// <summary>
		/// Errors are not caught here and reach the caller; finally still closes the connection
		/// whether the query succeeds or throws.
		/// </summary>
		public bool DoesFormulaBookExistWithPartAndVersion(string part, string version)
		{
			var connection = new SqlConnection(ConnectionString);
			var cmd = new SqlCommand("Select count(*) from dbo.FormulaBook where FormulaBookPart = @part and FormulaBookVersion = @version", connection);

			try
			{
				connection.Open();
				cmd.Parameters.AddWithValue("part", part);
				cmd.Parameters.AddWithValue("version", version);
				var count = (int) cmd.ExecuteScalar();
				return (count > 0);

			}
			finally
			{
				connection.Close();
			}
		}

		/// <summary>
		/// Deletes every COLORS row that no FORMULAS row refers to through ColorId, then logs the
		/// count. This command keeps the default timeout, unlike the product line cleanup, and
		/// errors reach the caller.
		/// </summary>
		public void DeleteColorsThatDontBelongToAFormula()
		{
			var connection = new SqlConnection(ConnectionString);
			// Open is outside the try, so a failed open throws before finally, when there is
			// nothing to close.
			connection.Open();
			try
			{
				var cmd =
					new SqlCommand( 
						@"DELETE FROM COLORS WHERE        (NOT EXISTS (SELECT        1 AS Expr1 FROM            FORMULAS WHERE        (ColorId = COLORS.ColorId)));",	
				 connection);
				var rowsAffected = cmd.ExecuteNonQuery();
				Log.InfoFormat("Deleted {0} colors that don't have formulas", rowsAffected);
			}
			finally
			{
				connection.Close();
			}
		}

		/// <summary>
		/// Runs the same orphan cleanup for ProductLines, keyed by ProductLineId, with the long
		/// DefaultTimeout.
		/// </summary>
		public void DeleteProductLinesThatDontBelongToAFormula()
		{
			var connection = new SqlConnection(ConnectionString);
			connection.Open();
			try
			{
				var cmd =
					new SqlCommand(
						@"DELETE FROM ProductLines WHERE        (NOT EXISTS (SELECT        1 AS Expr1 FROM            FORMULAS WHERE        (ProductLineId = ProductLines.ProductLineId)));",
						connection) {CommandTimeout = DefaultTimeout};
				var rowsAffected = cmd.ExecuteNonQuery();
				Log.InfoFormat("Deleted {0} colors that don't have formulas", rowsAffected);
			}
			finally
			{
				connection.Close();
			}
		}

		/// <summary>
		/// Returns the whole FormulaBook table through the typed adapter and does not catch errors.
		/// GetData returns a filled in-memory DataTable, so disposing the adapter leaves the result
		/// usable.
		/// </summary>
		public FormulaBookDataSet.FORMULABOOKDataTable FormulaBookRows()
		{
			using (var table = new FORMULABOOKTableAdapter())
			{
				table.Connection.ConnectionString = ConnectionString;
				return table.GetData();
			}
		}

		/// <summary>
		/// Deletes formula books one ID at a time on a single open connection, each with
		/// DefaultTimeout and its own log line. The loop has no transaction, so an exception
		/// partway leaves the earlier deletions in place. An empty sequence just opens and closes
		/// the connection.
		/// </summary>
		public void DeleteFormulaBooksWithIds(IEnumerable<Guid> formulaBookIds)
		{
			using (var conn = new SqlConnection(ConnectionString))
			{
				conn.Open();
				foreach (Guid formulaBookId in formulaBookIds)
				{
					using (var cmd = new SqlCommand("Delete from FormulaBook where FormulaBookId = @fbid", conn))
					{
						cmd.CommandTimeout = DefaultTimeout;
						cmd.Parameters.AddWithValue("@fbid", formulaBookId);
						var rows = cmd.ExecuteNonQuery();
						Log.Info("Deleted " + rows + " formula books ");
					}
				}
			}
		}

		#region Melbeza COLORHARMONYSETTINGS Table

		/// <summary>
		/// Lists every harmony with its stored flag converted by ToBool; returns an empty list on
		/// failure.
		/// </summary>
		public List<ColorHarmonySetting> GetHarmonyList()
		{
			var colorHarmonyList = new List<ColorHarmonySetting>();
			try
			{
				using (var colorHarmonyTableAdapter = new COLORHARMONYSETTINGSTableAdapter())
				{
					colorHarmonyTableAdapter.Connection.ConnectionString = ConnectionString;
					MelbeZaDB.COLORHARMONYSETTINGSDataTable colorHarmonyData = colorHarmonyTableAdapter.GetData();
					colorHarmonyList.AddRange(from MelbeZaDB.COLORHARMONYSETTINGSRow colorHarmonyRow in colorHarmonyData
										select new ColorHarmonySetting(colorHarmonyRow.ColorHarmonyName, colorHarmonyRow.IsEnabled.ToBool()));
				}
			}
			catch (Exception ex)
			{
				Log.Warn($"Unable to retrieve color navigator settings from melbeza database. [{ex.Message}]");
				return new List<ColorHarmonySetting>();
			}
			return colorHarmonyList;	
		}

		/// <summary>
		/// Returns the names from the adapter's GetDisabledHarmonies query: null on failure, an
		/// empty list when there are none.
		/// </summary>
		public List<string> GetDisabledHarmonyList()
		{
			var disabledHarmonyList = new List<string>();
			try
			{
				using (var colorHarmonyTableAdapter = new COLORHARMONYSETTINGSTableAdapter())
				{
					colorHarmonyTableAdapter.Connection.ConnectionString = ConnectionString;
					MelbeZaDB.COLORHARMONYSETTINGSDataTable colorHarmonyData = colorHarmonyTableAdapter.GetDisabledHarmonies();
					disabledHarmonyList.AddRange(from MelbeZaDB.COLORHARMONYSETTINGSRow colorHarmonyRow in colorHarmonyData
						select colorHarmonyRow.ColorHarmonyName);
				}
			}
			catch (Exception ex)
			{
				Log.Warn($"Unable to retrieve color navigator settings from melbeza database. [{ex.Message}]");
				return null;
			}
			return disabledHarmonyList;
		}

		/// <summary>
		/// Counts rows with exactly this harmony name; an error reads as not found.
		/// </summary>
		private static bool DoesHarmonyExist(string harmonyName)
		{
			using (SqlConnection connection = new SqlConnection(ConnectionString))
			{
				try
				{
					connection.Open();
					var cmd = new SqlCommand("Select count(*) from COLORHARMONYSETTINGS where ColorHarmonyName = @HarmonyName", connection);
					cmd.Parameters.AddWithValue("HarmonyName", harmonyName);
					var count = (int)cmd.ExecuteScalar();
					return (count > 0);
				}
				catch (Exception ex)
				{
					Log.Warn($"{nameof(DoesHarmonyExist)}. [{ex.Message}]");
					return false;
				}
			}
		}

		/// <summary>
		/// Upserts a harmony's enabled flag as 'Y' or 'N'. The row is built before the event so
		/// that listeners receive it, and they are notified before the write. A null name returns
		/// false and every other input returns true.
		/// </summary>
		public bool UpdateHarmonyEnableState(string harmonyName, bool enable)
		{
			if (harmonyName == null)
			{
				return false;
			}

			MelbeZaDB.COLORHARMONYSETTINGSRow colorHarmonyRow = _melbeZaDB.COLORHARMONYSETTINGS.NewCOLORHARMONYSETTINGSRow();
			colorHarmonyRow.ColorHarmonyName = harmonyName;
			colorHarmonyRow.IsEnabled = enable ? "Y" : "N";

			MelbezaSettingsUpdated?.Invoke("ColorHarmonySettings", colorHarmonyRow);

			try
			{
				using (var colorHarmonyTableAdapter = new COLORHARMONYSETTINGSTableAdapter())
				{
					colorHarmonyTableAdapter.Connection.ConnectionString = ConnectionString;
					if (!DoesHarmonyExist(harmonyName))
					{
						_melbeZaDB.COLORHARMONYSETTINGS.AddCOLORHARMONYSETTINGSRow(colorHarmonyRow);
						colorHarmonyTableAdapter.Update(_melbeZaDB);
					}
					else
					{
						colorHarmonyTableAdapter.UpdateQuery(enable ? "Y" : "N", harmonyName);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warn("Unable to update PRICEBANDS table.", ex);
			}
			return true;
		}

		#endregion

		#endregion
	}
}
