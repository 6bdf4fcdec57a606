/*
 * Declares read-only values for an About page: software version and patch strings, a number
 * string, and lists of database, screen saver and logo names grouped by kind, with no setters.
 */
using System.Collections.Generic;

namespace Dalmelor.Housekeeping.About
{
    /// <summary>
    /// Version, patch and installed databases for the About page.
    /// </summary>
    public interface IAboutWombatModel
    {
        string WombatCBONumber { get; }
        string WombatSWVersion { get; }
        List<string> FandeckDatabases { get; }
        List<string> PaintDatabases { get; }
        List<string> FormulaBookDatabases { get; }
        List<string> InstalledDatabases { get; }
        List<string> ScreenSaversAndLogos { get; }
        string WombatSWPatch { get; }
        List<string> PaintLineDatabases { get; }
    }
}
