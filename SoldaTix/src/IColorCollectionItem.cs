/*
 * Describes a color as a color-collection entry. Besides name, number and appearance, it carries
 * barcode, product, base and available bases, paint database, gloss, sample image, and a DE with
 * its formatted text and visibility. Most members are settable, but CanSize and CanVolume are
 * read-only. It pairs System.Drawing.Color with WPF Visibility values and is cloneable through
 * ICloneable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using ColorLibWrapper.ColorSpace;
using SoldaTix.Paint;
using SoldaTix.ProductOptions;

namespace SoldaTix
{
	public interface IColorCollectionItem : ICloneable
	{
		string Name { get; set; }

		string Number { get; set; }

		Color Color { get; set; }

		LCh LCh { get; set; }

		IReflectanceSet ReflectanceSet { get; set; }

		List<Reflectance> Reflectances { get; set; }

		string ColorCollection { get; set; }

		string ColorCollectionPartNumber { get; set; }

		string BarCode { get; set; }

		string Product { get; set; }

		string CanSize { get; }

		double CanVolume { get; }

		Visibility ColorSwatchVisible { get; set; }

		string HexColor { get; set; }

		string Base { get; set; }

		string PaintDatabase { get; set; }

		string PaintDatabasePartNumber { get; set; }

		string FormattedDE { get; set; }

		EDatabaseType ColorCollectionDatabaseType { get; set; }

		double DE { get; set; }

		Visibility DEVisible { get; set; }

		string DisplayedProduct { get; set; }

		bool IsFromPortable { get; set; }

		IList<IBase> AvailableBases { get; set; }

		GlossValue Gloss { get; set; }

		byte[] SampleImage { get; set; }
	}
}
