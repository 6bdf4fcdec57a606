/*
 * Collects the installed formula book, color matching and paint line databases into one list, then
 * orders and filters it by the enabled paint lines. GetSortedPaintLines and FindDatabaseForID both
 * work from that same unfiltered list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using log4net;
using SoldaTix;
using SoldaTix.Utility;
using System.Collections.Concurrent;
using Raima = RaimaNet.Dao;
using System.Linq;
using Newtonsoft.Json;

namespace GalsaRio.CustomerFiles {	
	/// <summary>
	/// Factory class that creates the paintlines available to the current user.
	/// </summary>
	public class PaintLineFactory : IPaintLineFactory {
        private readonly Raima.IInstalledDatabasesDao _installedDatabasesDao;        
		private readonly IPaintLines _paintLines;		        

		/// <summary>
		/// required For AOP.
		/// </summary>
		protected PaintLineFactory() { }

		public PaintLineFactory(Raima.IInstalledDatabasesDao installedDatabasesDao, IPaintLines paintLines) {
			_installedDatabasesDao = installedDatabasesDao;			
			_paintLines = paintLines;
		}
		
		public virtual List<IDatabase> GetSortedPaintLines() {
			return SortPaintLines(GetAllPaintLinesUnfilteredUnSorted());
		}

		/// <summary>
		/// Inner join keyed on part number: the result follows the order of the enabled entries,
		/// databases whose Part is not enabled are dropped, and a part matching twice appears
		/// twice.
		/// </summary>
		public virtual List<IDatabase> SortPaintLines(List<IDatabase> unsortedList) {
			return new List<IDatabase>(
								StringUtils.GetPartNumbersFromPaintLineStrings(_paintLines.EnabledPaintLines.Cast<string>().ToList()).Join(
								unsortedList,
								s => s, d => d.Part,
								(s,d) => d));
		}

		public virtual IDatabase FindDatabaseForID(string id) {
			// Returns the first match in concatenation order, or null when no Part equals id.
			return GetAllPaintLinesUnfilteredUnSorted().Find(db => db.Part.Equals(id));
		}

		/// <summary>
		/// Lists are appended in this fixed order without removing duplicates.
		/// </summary>
		public virtual List<IDatabase> GetAllPaintLinesUnfilteredUnSorted() {
			List<IDatabase> list = new List<IDatabase>();
			list.AddRange(_installedDatabasesDao.GetFormulaBookDatabases());
			list.AddRange(_installedDatabasesDao.GetColorMatchingDatabases());
			list.AddRange(_installedDatabasesDao.GetPaintLineDatabases());
			return list;
		}
	}
}
