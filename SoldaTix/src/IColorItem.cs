using System.Drawing;
using ColorLibWrapper.ColorSpace;
using SoldaTix.Paint;

namespace SoldaTix
{
	/// <summary>
	/// The generic color the application works with.  Generally bound to intermediate results (lookup or find match results).
	/// Should be used when there is no need for Color Collection context (base, barcode), which is covered by <see cref="IColorCollectionItem"/>
	/// </summary>
	public interface IColorItem
	{
		/// <summary>
		/// Gets or sets the name of the color.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets or sets the number of the color.
		/// </summary>
		string Number { get; }

		/// <summary>
		/// Gets or sets the reflected color value.
		/// </summary>
		Color Color { get; set; }

		/// <summary>
		/// Gets or sets the Lch of the color.
		/// </summary>
		LCh LCh { get; set; }

		/// <summary>
		/// Gets or sets the name of the color collection the color item is from
		/// </summary>
		string ColorCollection { get; }

		/// <summary>
		/// Gets or sets the part number of the color collection database the color is from
		/// </summary>
		string ColorCollectionPartNumber { get; }

		/// <summary>
		/// Gets or sets the type of the database the color is from
		/// </summary>
		EDatabaseType ColorCollectionDatabaseType { get; }

		/// <summary>
		/// Gets or sets the barcode of the color (Used to print formula, and correlate color to inventory)
		/// </summary>
		string BarCode { get; set; }

		/// <summary>
		/// Gets or sets the reflectance of the color.
		/// </summary>
		IReflectanceSet Reflectances { get; }

		/// <summary>
		/// Gets or sets whether or not the color is selected to be looked up in an optional secondary gun.
		/// </summary>
		bool UseForLookup { get; set; }
	}
}
