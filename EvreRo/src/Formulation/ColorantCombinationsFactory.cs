/*
 * Caches one fully loaded ColorantCombinations per database path, so the XML is read only on the
 * first request for that path and later requests share the same instance.
 */
namespace EvreRo.Formulation
{
	using System.Collections.Generic;

	public class ColorantCombinationsFactory
	{
		/// <summary>
		/// Keys are compared as exact strings, so two spellings of the same folder yield separate
		/// entries.
		/// </summary>
		private readonly Dictionary<string, ColorantCombinations> _databasePathToColorantCombinations;
		public ColorantCombinationsFactory()
		{
			_databasePathToColorantCombinations = new Dictionary<string, ColorantCombinations>();
		}

		/// <summary>
		/// Virtual, so a subclass can supply instances another way.
		/// </summary>
		public virtual ColorantCombinations GetColorantCombinations(string databasePath)
		{
			if (_databasePathToColorantCombinations.ContainsKey(databasePath))
			{
				return _databasePathToColorantCombinations[databasePath];
			}

			_databasePathToColorantCombinations[databasePath] = CreateColorantCombinations(databasePath);

			return _databasePathToColorantCombinations[databasePath];
		}

		private static ColorantCombinations CreateColorantCombinations(string databasePath)
		{
			var colorantCombinations = new ColorantCombinations();
			colorantCombinations.SetAvoidColorantCombinations(databasePath);
			colorantCombinations.SetNoColorantCombinations(databasePath);
			colorantCombinations.SetAvailableBases(databasePath);
			colorantCombinations.SetBaseAssignments(databasePath);
			colorantCombinations.SetAvoidMessage(databasePath);
			colorantCombinations.SetNoMessage(databasePath);
			colorantCombinations.SetDisplayAvoidMessage(databasePath);
			colorantCombinations.SetDisplayNoMessage(databasePath);
			return colorantCombinations;
		}
	}
}
