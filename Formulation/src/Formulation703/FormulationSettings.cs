/*
 * Supplies the formulation working directory as the Form32 subfolder of the data directory
 * reported by the injected file utilities. The path is rebuilt on every read.
 */
using System.IO;
using SoldaTix.Utility;

namespace Formulation.Formulation703{
    public class FormulationSettings : IFormulationSettings{
        #region Constants and Fields

        private readonly IFileUtils _fileUtils;

        #endregion

        public FormulationSettings(IFileUtils fileUtils){
            _fileUtils = fileUtils;
        }

        public string FormulationDirectory{
            get{return Path.Combine(_fileUtils.ColorDesignerDataDirectory, "Form32");}
        }
    }
}
