/*
 * Import source types and the default backup and restore path.
 */
namespace Dalmelor.Housekeeping.CustomerFiles

{

    public enum EDatabaseImportType

    {

        PaintMaker,

        ColoRx,

        ColorDesigner

    }

    public interface IBackupRestoreModel
    {
        string DefaultPath { get; set; }
    }
}
