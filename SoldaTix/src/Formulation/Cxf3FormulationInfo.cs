/*
 * Bundles a file name, that file's text contents and a spectro model string, each set once by the
 * constructor and read-only afterwards.
 */
namespace SoldaTix.Formulation
{
	public class Cxf3FormulationInfo
	{
		public string Filename { get; private set; }
		public string FileContents { get; private set; }
		public string SpectroModel { get; private set; }

		public Cxf3FormulationInfo(string filename, string fileContents, string spectroModel)
		{
			Filename = filename;
			FileContents = fileContents;
			SpectroModel = spectroModel;
		}
	}
}
