/*
 * Declares a factory that builds can size sets from a file path, with a NoSort variant, and
 * returns a can index for a volume.
 */
namespace SoldaTix.CanSizes
{
    public interface ICanSizeIniFactory
    {
        ICanSizeINI CreateCanSizeIni(string filePath);

        ICanSizeINI CreateCanSizeIniNoSort(string filePath);

        int GetCanSizeIndexForFile(string canSizeINIFile, float containingVolume);
    }
}
