/*
 * A colorant identified by ID, with its color held both as an ARGB string and as a Color.
 */
using System.Drawing;

namespace SoldaTix
{
	public interface IColorant
	{
		string ID { get; }

		string ARGB { get; set; }

		Color Color { get; set; }
	}
}
