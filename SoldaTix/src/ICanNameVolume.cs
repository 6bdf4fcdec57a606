/*
 * A can described by a settable name and a volume.
 */
namespace SoldaTix
{
	public interface ICanNameVolume
	{
		string Name { get; set; }

		double Volume { get; set; }
	}
}
