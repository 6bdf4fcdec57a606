/*
 * Supplies the default backup folder, a CustomerFileBackups subfolder of the install directory;
 * assignments are ignored.
 */
using EvreRo;

namespace Dalmelor.Housekeeping.CustomerFiles
{
    class BackupRestoreModel : IBackupRestoreModel
    {
        public string DefaultPath {
            get { return System.IO.Path.Combine(WombatConfig.GetInstallDirectory(),"CustomerFileBackups"); }
            set {  }  
        }
    }
}
