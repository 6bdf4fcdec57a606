using System;
using System.Collections.Generic;
using ColorLibWrapper.ColorSpace;

namespace SoldaTix
{
	/// <summary>
	/// Represents all the information about a single database on the user's computer.
	/// </summary>
	public interface IDatabase
	{
		/// <summary>
		/// Gets the name of the database file
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets the folder path of the database file.
		/// </summary>
		string Path { get; }

		/// <summary>
		/// Gets the full path of the database file.
		/// </summary>
		string MDFPath { get; }

		/// <summary>
		/// Gets the part number of the database file.  This corresponds to a part number of a Product.
		/// </summary>
		string Part { get; }

		/// <summary>
		/// Gets the database file version
		/// </summary>
		string Version { get; }

		/// <summary>
		/// Gets the colorant set of the database file
		/// </summary>
		string ColorantSetName { get; }

		/// <summary>
		/// Gets the database file type
		/// </summary>
		EDatabaseType Type { get; }

		/// <summary>
		/// indicates whether or not the database (product) start with the given part 
		/// </summary>
		bool IsDatabaseTypeOfPart(string part);

		/// <summary>
		/// Gets whether or not the database contains 0/45 geometry reflectance data
		/// </summary>
		bool IsAlraLio045Database { get; }

		/// <summary>
		/// Gets whether or not the database contains SPHERE geometry reflectance data
		/// </summary>
		bool IsAlraLioSphereDatabase { get; }

		/// <summary>
		/// Gets whether or not the database contains Colorgen SPHERE geometry reflectance data
		/// </summary>
		bool IsColorgenSphereDatabase { get; }

		/// <summary>
		/// Gets whether or not the database has any color collection links.  
		/// </summary>
		bool HasLinkedDatabases { get; }

		/// <summary>
		/// Gets a <see cref="List{T}"/> of all the color collection links of the database.
		/// </summary>
		List<string> LinkedDatabasePartNumbers { get; }

		/// <summary>
		/// Gets whether the database is installed on the computer.
		/// </summary>
		bool IsDatabaseInstalled { get; }

		/// <summary>
		/// Gets all the capsure fandeck links of the database.
		/// </summary>
		IEnumerable<Guid> LinkedCapsureFandecks { get; }

		/// <summary>
		/// Gets whether the database geometry type.
		/// </summary>
		EGeometry Geometry { get; }
	}

	/// <summary>
	/// Database with an extra name, shot size and sort criteria.
	/// </summary>
	public interface IDatabase803 : IDatabase
	{
		/// <summary>
		/// Gets the Velocis name of the database.
		/// </summary>
		string VelocisName { get; }

		/// <summary>
		/// Gets the database shotsize of the database.
		/// </summary>
		double ShotSize { get; }

		/// <summary>
		/// Gets the sort criteria of the database
		/// </summary>
		string SortCriteria { get; }
	}
}
