/*
 * Holds colorant-combination rules and related display settings read from a combinations.xml file
 * inside a given database folder. Each Set method takes the folder path, loads that file afresh
 * and stores one part of it. The matching Get returns the stored value. Until its Set has run, or
 * when the file is absent, a Get returns the constructor default: an empty collection, an empty
 * string or false. The avoid and no rule sets share one parser, which differs only by the element
 * name it reads under each table's Database node.
 */
namespace EvreRo.Formulation
{
	using System.Collections.Generic;
	using System.IO;
	using System.Xml.Linq;


	public class ColorantCombinations : IColorantCombinations
	{
		/// <summary>
		/// Maps each table's Name text to a dictionary keyed by the position (0, 1, 2…) of each
		/// ArrayOfString element; the value is that element's colorant strings in document order.
		/// </summary>
		private IDictionary<string, Dictionary<int, List<string>>> _avoidColorantCombinations;
		/// <summary>
		/// Same shape as the avoid map, but filled from NoFormulas elements.
		/// </summary>
		private IDictionary<string, Dictionary<int, List<string>>> _noColorantCombinations;
		private readonly List<string> _baseAssignments;
		private readonly List<string> _availableBases;
		private string _avoidMessage;
		private string _noMessage;
		private bool _displayAvoidMessage;
		private bool _displayNoMessage;
		private readonly string _combinationsFile;

		public ColorantCombinations()
		{
			_avoidColorantCombinations = new Dictionary<string, Dictionary<int, List<string>>>();
			_noColorantCombinations = new Dictionary<string, Dictionary<int, List<string>>>();
			_baseAssignments = new List<string>();
			_availableBases = new List<string>();
			_avoidMessage = string.Empty;
			_noMessage = string.Empty;
			_displayAvoidMessage = false;
			_displayNoMessage = false;
			_combinationsFile = "combinations.xml";
		}

		public IDictionary<string, Dictionary<int, List<string>>> GetAvoidColorantCombinations()
		{
			return _avoidColorantCombinations;
		}

		public void SetAvoidColorantCombinations(string paintDatabasePath)
		{
			// Replaces the whole map rather than merging into it, so a call made when the file is
			// missing leaves an empty map.
			_avoidColorantCombinations = ParseColorantValues(paintDatabasePath, "AvoidFormulas");
		}

		public IDictionary<string, Dictionary<int, List<string>>> GetNoColorantCombinations()
		{
			return _noColorantCombinations;
		}

		public void SetNoColorantCombinations(string paintDatabasePath)
		{
			_noColorantCombinations = ParseColorantValues(paintDatabasePath, "NoFormulas");
		}

		public List<string> GetBaseAssignments()
		{
			return _baseAssignments;
		}

		public void SetBaseAssignments(string paintDatabasePath)
		{
			var combinationsPath = Path.Combine(paintDatabasePath, _combinationsFile);
			if (File.Exists(combinationsPath))
			{
				// Entries are appended to the existing list in document order; the list is never
				// cleared first.
				var baseAssignments = XDocument.Load(combinationsPath).Root.Element("BaseAssignments").Elements("string");
				foreach (var baseAssignment in baseAssignments)
				{
					_baseAssignments.Add(baseAssignment.Value);
				}
			}
		}

		public List<string> GetAvailableBases()
		{
			return _availableBases;
		}

		public void SetAvailableBases(string paintDatabasePath)
		{
			var combinationsPath = Path.Combine(paintDatabasePath, _combinationsFile);
			if (File.Exists(combinationsPath))
			{
				var baseAssignments = XDocument.Load(combinationsPath).Root.Element("AvailableBases").Elements("string");
				foreach (var availableBasesAssignment in baseAssignments)
				{
					_availableBases.Add(availableBasesAssignment.Value);
				}
			}
		}

		public string GetAvoidMessage()
		{
			return _avoidMessage;
		}

		public void SetAvoidMessage(string paintDatabasePath)
		{
			var combinationsPath = Path.Combine(paintDatabasePath, _combinationsFile);
			if (File.Exists(combinationsPath))
			{
				// When the file is absent the message keeps its previous value, which is the empty
				// string on a fresh instance.
				var avoidMessage = XDocument.Load(combinationsPath).Root.Element("Messages").Element("AvoidMessage");
				_avoidMessage = avoidMessage.Value;
			}
		}

		public string GetNoMessage()
		{
			return _noMessage;
		}

		public void SetNoMessage(string paintDatabasePath)
		{
			var combinationsPath = Path.Combine(paintDatabasePath, _combinationsFile);
			if (File.Exists(combinationsPath))
			{
				var noMessage = XDocument.Load(combinationsPath).Root.Element("Messages").Element("NoMessage");
				_noMessage = noMessage.Value;
			}
		}

		public bool GetDisplayAvoidMessage()
		{
			return _displayAvoidMessage;
		}

		public void SetDisplayAvoidMessage(string paintDatabasePath)
		{
			var combinationsPath = Path.Combine(paintDatabasePath, _combinationsFile);
			if (File.Exists(combinationsPath))
			{
				// ReSharper disable once PossibleNullReferenceException
				var displayAvoidMessage = XDocument.Load(combinationsPath).Root.Element("Messages").Element("AvoidActive").Value;
				// Only the exact lowercase text "true" or "false" changes the flag, because
				// string.Equals is ordinal and case-sensitive; "True" or "1" leaves the previous
				// value in place.
				if (displayAvoidMessage.Equals("true"))
				{
					_displayAvoidMessage = true;
				}
				else if (displayAvoidMessage.Equals("false"))
				{
					_displayAvoidMessage = false;
				}
			}
		}

		public bool GetDisplayNoMessage()
		{
			return _displayNoMessage;
		}

		public void SetDisplayNoMessage(string paintDatabasePath)
		{
			var combinationsPath = Path.Combine(paintDatabasePath, _combinationsFile);
			if (File.Exists(combinationsPath))
			{
				// ReSharper disable once PossibleNullReferenceException
				var displayNoMessage = XDocument.Load(combinationsPath).Root.Element("Messages").Element("NoActive").Value;
				// Same rule as the avoid flag: only exact "true" or "false" changes it.
				if (displayNoMessage.Equals("true"))
				{
					_displayNoMessage = true;
				}
				else if (displayNoMessage.Equals("false"))
				{
					_displayNoMessage = false;
				}
			}
		}

		/// <summary>
		/// Builds a fresh map on each call. For example, a table named T1 whose section holds two
		/// ArrayOfString elements, [a, b] and [c], becomes T1 → {0: [a, b], 1: [c]}.
		/// </summary>
		private IDictionary<string, Dictionary<int, List<string>>> ParseColorantValues(string paintDatabasePath, string formulaAction)
		{
			IDictionary<string, Dictionary<int, List<string>>> colorantCombinations = new Dictionary<string, Dictionary<int, List<string>>>();

			var combinationsPath = Path.Combine(paintDatabasePath, _combinationsFile);
			// With no file, the empty map is returned.
			if (File.Exists(combinationsPath))
			{
				var tables = XDocument.Load(combinationsPath).Root.Element("Tables").Elements("TableSerializationData");
				foreach (var table in tables)
				{
					var tableName = table.Element("Name");

					var arrayOfStrings = table.Element("Database").Element(formulaAction).Elements("ArrayOfString");
					// Restarts at zero for each table, so positions are local to their table.
					var index = 0;

					var avoidFormulaItem = new Dictionary<int, List<string>>();
					foreach (var arrayOfString in arrayOfStrings)
					{
						var allColorants = arrayOfString.Elements("string");

						var colorants = new List<string>();
						foreach (var colorant in allColorants)
						{
							colorants.Add(colorant.Value);
						}

						avoidFormulaItem.Add(index++, colorants);
					}

					// Dictionary.Add throws ArgumentException if two tables carry the same Name
					// text.
					colorantCombinations.Add(tableName.Value, avoidFormulaItem);
				}
			}

			return colorantCombinations;
		}
	}
}
