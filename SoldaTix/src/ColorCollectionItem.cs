/*
 * Holds one color entry shown to the user: its identifiers, display color, colorimetric data,
 * product and database links, can size, gloss and sample image, plus the Visibility values a WPF
 * view binds to. Setting Product also fills DisplayedProduct while that is still empty, so the
 * order of assignments decides what is displayed. Clone builds a new item that gets its own list
 * of available bases, and GetColorSwatchVisibility maps an empty color to a hidden swatch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using ColorLibWrapper.ColorSpace;
using SoldaTix.Paint;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;

namespace SoldaTix
{
    public class ColorCollectionItem : IColorCollectionItem, ICloneable
    {
        #region Constructors

        public ColorCollectionItem()
        {
            // The delta E column starts collapsed. ColorSwatchVisible keeps the enum's zero value,
            // which is Visible.
            DEVisible = Visibility.Collapsed;
        }

        #endregion

        #region Properties

        public string Name { get; set; }

        public string Number { get; set; }

        public Color Color { get; set; }

        public LCh LCh { get; set; }

        public IReflectanceSet ReflectanceSet { get; set; }

        public List<Reflectance> Reflectances { get; set; }

        public string ColorCollection { get; set; }

        public string ColorCollectionPartNumber { get; set; }

		public string BarCode { get; set; }

        public string DisplayedProduct { get; set; }

        public bool IsFromPortable { get; set; }

        private string _product;
        public string Product
        {
            get { return _product; }
            set
            {
                _product = value;
                // DisplayedProduct is filled only when StringUtils.IsEmpty reports it empty. For
                // example, Product = "A" on a new item sets both to "A", and a later Product = "B"
                // leaves DisplayedProduct at "A".
                if (StringUtils.IsEmpty(DisplayedProduct))
                {
                    DisplayedProduct = value;
                }                
            }
        }

		public string HexColor { get; set; }

		public string PaintDatabase { get; set; }

		public string PaintDatabasePartNumber { get; set; }

		public string FormattedDE { get; set; }

		public double DE { get; set; }

		public IList<IBase> AvailableBases { get; set; }

		public string MatchQuality { get; set; }

		public Visibility DEVisible { get; set; }

		public string Base { get; set; }

	    public EDatabaseType ColorCollectionDatabaseType { get; set; }

		public string CanSize { get; set; }

		public double CanVolume { get; set; }

        public Visibility ColorSwatchVisible { get; set; }

        /// <summary>
        /// Gets or sets the gloss.
        /// </summary>
        /// <value>
        /// The gloss.
        /// </value>
        public GlossValue Gloss { get; set; }

        /// <summary>
        /// Gets or sets the sample image.
        /// </summary>
        /// <value>
        /// The sample image.
        /// </value>
	    public byte[] SampleImage { get; set; }
        #endregion

        #region Overloaded methods

        public override string ToString()
        {
            return $"Name: {Name}, Number: {Number}, Product: {Product}, HexColor: {HexColor}, "
                   + $"PaintLine: {PaintDatabase}, Base: {Base}, CanSize: {CanSize}, Color: {Color}, ColorCollection: {ColorCollection}, "
                   + $"ColorCollectionDatabaseType: {ColorCollectionDatabaseType}, ColorSwatchVisible: {ColorSwatchVisible}, Gloss: {Gloss}";
        }

        #endregion

		public object Clone()
		{
			// Product is assigned before DisplayedProduct, so the source's DisplayedProduct
			// overwrites whatever the setter copied. ReflectanceSet, Reflectances, BarCode,
			// IsFromPortable, DE, FormattedDE and MatchQuality are not carried over. DEVisible
			// comes back Collapsed from the constructor, and the clone refers to the same
			// SampleImage array.
			return new ColorCollectionItem
			{
                Name = Name,
                Number = Number,
				Color = Color,
				LCh = LCh,
                ColorCollection = ColorCollection,
                ColorCollectionPartNumber = ColorCollectionPartNumber,
                Product = Product,
                DisplayedProduct = DisplayedProduct,
				HexColor = HexColor,
				PaintDatabase = PaintDatabase,
                PaintDatabasePartNumber = PaintDatabasePartNumber,
				Base = Base,
				ColorCollectionDatabaseType = ColorCollectionDatabaseType,
				CanSize = CanSize,
				CanVolume = CanVolume,
				ColorSwatchVisible = ColorSwatchVisible,
				AvailableBases = BuildBaseList(AvailableBases),
				Gloss = Gloss,
			    SampleImage = SampleImage,
			};
		}

        private static IList<IBase> BuildBaseList(IEnumerable<IBase> availableBases)
        {
            // Copies the sequence into a new list, so adding or removing bases on a clone leaves
            // the source's list unchanged; the IBase elements themselves are shared. A null input
            // stays null.
            return availableBases == null 
                ? null 
                : availableBases.ToList();
        }

        public static Visibility GetColorSwatchVisibility(Color colorSwatchColor)
        {
            // Color equality compares the whole struct, including its name and known-color state.
            // So only a value equal to Color.Empty hides the swatch, and a transparent FromArgb(0,
            // 0, 0, 0) still shows. Hidden keeps the layout space, unlike Collapsed.
            return !colorSwatchColor.Equals(Color.Empty) 
                ? Visibility.Visible 
                : Visibility.Hidden;
        }
    }
}
