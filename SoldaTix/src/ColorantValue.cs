/*
 * Holds a colorant id and its hex color text. Setting ARGB derives a '#'-prefixed SwatchRGB and
 * its R, G and B parts, and raises change notifications for the bound view.
 */
using System.Drawing;
using SoldaTix.MVVM;

namespace SoldaTix
{
	public class ColorantValue : ViewModelBase
	{
	    private string _argb;
		public ColorantValue()
	    {
	    }

		public ColorantValue(string colorantID, string argb)
	    {
			ColorantId = colorantID;
			ARGB = argb;
	    }

		public string ColorantId { get; set; }

		public string ARGB {
			get { return _argb; }
			set
			{
				_argb = value;
				OnPropertyChanged("ARGB");
				SwatchRGB = string.Format("#{0}", value);
				UpdateRGBValues();
				OnPropertyChanged("SwatchRGB");
			}
		}

        private void UpdateRGBValues()
		{
			// Only 7-character swatch strings ('#' plus six hex digits) are parsed. Eight hex
			// digits give 9 characters and leave R, G and B at their previous values.
			if (string.IsNullOrEmpty(SwatchRGB) || SwatchRGB.Length != 7)
			{
				return;
			}
			var color = ColorTranslator.FromHtml(SwatchRGB);
			R = color.R;
			G = color.G;
			B = color.B;
		}

	    public int R { get; set; }


        public int G { get; set; }


        public int B { get; set; }


        public string SwatchRGB { get; set; }


		public string RefId { get; set; }
	}
}
