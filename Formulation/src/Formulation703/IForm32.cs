/*
 * Declares engine calls that run formulation, decompress a colorant file and read base prefill.
 */
namespace Formulation.Formulation703
{
	public interface IForm32
	{
		int Formulate32(string formulationPath);
		int DecompressColorantXCCFile(string sourcePath, string destinationPath);
		float GetBasePrefill(string xcFile, int baseNumber);
	}
}
