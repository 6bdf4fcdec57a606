/*
 * Builds the colorant sets offered per paint database and edits pigment stock flags on disk.
 * LoadColorantSets walks only databases whose Part is listed in EnabledPaintLines and merges
 * databases that share a ColorantSetName into one set. It keeps each set's list as a Deselect
 * entry followed by pigments sorted by name. UpdateColorantAvailability finds databases whose set
 * name matches the selected formula cost set and rewrites the InStock flag in their
 * FormulaDisplay.xml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using log4net;
using SoldaTix.Utility;

namespace Dalmelor.Housekeeping.Dispenser
{
	public class ColorantSets : IColorantSets
	{
		private readonly IDispenserSetupModel _dispenserSetupModel;
		private readonly ISettingsWrapper _settings;
		private static readonly ILog Log = LogManager.GetLogger(typeof(ColorantSet));

		public ColorantSets(IDispenserSetupModel dispenserSetupModel, ISettingsWrapper settingsWrapper)
		{
			_dispenserSetupModel = dispenserSetupModel;
			_settings = settingsWrapper;
		}

		public List<ColorantSet> LoadColorantSets()
		{
			var colorantSets = new List<ColorantSet>();

			var enabledDatabases = _dispenserSetupModel.PaintDatabases.Where(IsEnabledPaintLine);

			foreach (var database in enabledDatabases)
			{
				var colorants = new List<SoldaTix.DisplayPigment>();

				var db = database;
				// Looks for a set already built for an earlier database with the same
				// ColorantSetName.
				var existingColorantSet = colorantSets.FirstOrDefault(set => set.Name.Equals(db.ColorantSetName));

				if (existingColorantSet == null)
				{
					// A new list starts with Deselect so that the RemoveAt(0) below drops that
					// entry in both branches, since a merged list also begins with it.
					colorants.Add(new SoldaTix.DisplayPigment(Dalmelor.Properties.Strings.PigmentDeselect, System.Drawing.Color.Empty, "#000000", false));
					colorants.AddRange(_dispenserSetupModel.GetColorantsForSelectedDatabase((database.Part)));
				}
				else
				{
					// concatenate unique colorants to set and then keep it sorted
					var newColorants = _dispenserSetupModel.GetColorantsForSelectedDatabase(database.Part).Where(dupes => !existingColorantSet.ColorantList.Select(existing => existing.PigmentName).ToList().Contains(dupes.PigmentName)).ToList();

					// Only pigments whose name is not yet in the set are appended, in place. The
					// old set is removed so that it is re-added once, re-sorted, under the same
					// name.
					existingColorantSet.ColorantList.AddRange(newColorants);

					colorants.AddRange(existingColorantSet.ColorantList);
					colorantSets.Remove(existingColorantSet);
				}

				colorants.RemoveAt(0); // remove Deselect for sorting

				// Sorting by PigmentName and then putting Deselect back in front keeps it first,
				// e.g. merging [Deselect, B, D] with a new A gives [Deselect, A, B, D].
				var sortedColorants = colorants.OrderBy(x => x.PigmentName).ToList();

				colorants.Clear();

				colorants.Add(new SoldaTix.DisplayPigment(Dalmelor.Properties.Strings.PigmentDeselect, System.Drawing.Color.Empty, "#000000", false));
				colorants.AddRange(sortedColorants);

				// An empty ColorantSetName falls back to "Name (Part)", the same name
				// UpdateColorantAvailability derives.
				colorantSets.Add(new ColorantSet{Name = String.IsNullOrEmpty(database.ColorantSetName) ? CreateColorantSetNameFromDatabase(database) : database.ColorantSetName, ColorantList = colorants});
			}

			// The returned sets are ordered by set name.
			colorantSets = colorantSets.OrderBy(x => x.Name).ToList();

			return colorantSets;
		}

		private bool IsEnabledPaintLine(SoldaTix.IDatabase database)
		{
			return _settings.EnabledPaintLines.Cast<string>().ToList().Contains(database.Part);
		}

		public static string CreateColorantSetNameFromDatabase(SoldaTix.IDatabase database)
		{
			return String.Format("{0} ({1})", database.Name, database.Part);
		}

		public void UpdateColorantAvailability(string pigmentId, bool isAvailable)
		{
			var colorantSetToUpdate = _settings.SelectedFormulaCostColorantSetName;
			// With no selected set, no file is touched.
			if (String.IsNullOrEmpty(colorantSetToUpdate)) return;

			foreach (var currentDatabase in _dispenserSetupModel.PaintDatabases)
			{
				var currentColorantSetName = currentDatabase.ColorantSetName;

				// Uses the same naming rule as LoadColorantSets so the selected name can match.
				if (String.IsNullOrEmpty(currentColorantSetName))
				{
					currentColorantSetName = CreateColorantSetNameFromDatabase(currentDatabase);
				}

				var fileUtils = new FileUtils();

				// this is the database we are currently updating
				if (currentColorantSetName.Equals(colorantSetToUpdate))
				{
					// Every database whose set name matches is updated, so a merged set changes
					// each of its files.
					var pathToFormulaDisplayFile = fileUtils.PathCombine(currentDatabase.Path, @"FormulaDisplay.xml");

					if (!File.Exists(pathToFormulaDisplayFile))
					{
						Log.ErrorFormat("FormulaDisplay.xml wasn't found in " + currentDatabase.Path);
						// A missing file skips only this database; the loop goes on.
						continue;
					}

					// Parsing happens outside the try, so malformed XML or a read failure is not
					// caught here.
					XDocument document = XDocument.Parse(File.ReadAllText(pathToFormulaDisplayFile));
					
					try
					{
						var pigmentElements = document.Root.Elements("AvailablePigments").Elements("Pigment");
						// Each Pigment element with a matching ID gets InStock set to "true" or
						// "false".
						foreach (var pigmentElement in pigmentElements.Where(pigment => ((string)pigment.Attribute("ID")).Equals(pigmentId)))
						{
							pigmentElement.Element("InStock").Value = isAvailable ? "true" : "false";
						}
					}
					catch (Exception ex)
					{
						Log.Warn("UpdateColorantAvailability", ex);
					}

					// The file is saved even after a caught exception, keeping any edits made
					// before it.
					document.Save(pathToFormulaDisplayFile);
				}
			}
		}
	}
}
