/*
 * Chooses where can sizes come from: a CanSizeINI over the given file when that file exists,
 * otherwise the built-in DefaulCanSizeINI list. The creation methods are virtual, so a subclass
 * can supply other instances.
 */
using System.IO;

namespace SoldaTix.CanSizes
{
    public class CanSizeIniFactory : ICanSizeIniFactory
    {
        public virtual ICanSizeINI CreateCanSizeIni(IDatabase database)
        {
            // The file is expected as Cansizes.ini directly inside the database folder.
            var path = Path.Combine(database.Path, "Cansizes.ini");
            return CreateCanSizeIni(path);
        }
        public virtual ICanSizeINI CreateCanSizeIni(string filePath)
        {
            return File.Exists(filePath) ? 
                new CanSizeINI(new INIReader(filePath)) :
                (ICanSizeINI) new DefaulCanSizeINI();
        }

        public virtual ICanSizeINI CreateCanSizeIniNoSort(string filePath)
        {
            return File.Exists(filePath) ?
                new CanSizeINI(new INIReader(filePath), false) :
                (ICanSizeINI)new DefaulCanSizeINI();
        }

        /// <summary>
        /// Returns the position of the first can whose volume exactly equals containingVolume, or
        /// -1 if there is none. The position is an index into the volume-sorted list, not the can's
        /// Number. It builds a fresh CanSizeIniFactory, so overrides on this instance are not used.
        /// </summary>
        public int GetCanSizeIndexForFile(string canSizeINIFile, float containingVolume)
        {
            var canSize = new CanSizeIniFactory().CreateCanSizeIni(canSizeINIFile);
            for (int i = 0; i < canSize.Cans.Count; i++)
            {
                if (canSize.Cans[i].Volume == containingVolume)
                    return i;
            }
            return -1;            
        }
    }
}
