using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using VALNEVIKDatabasePackager;


namespace AutoUpdates
{
    /// <summary>
    /// Contract for the update component: members are listed in the order a caller normally drives
    /// them, check with IsUpdateAvailable, then SendUpdateRequest, then Download, then Install, and
    /// StoreUpdatedDatabases after that. SendUpdateRequest returns a nullable bool, so callers must
    /// treat null (a network problem) apart from false; testing it as a plain bool loses that case.
    /// Download takes the caller's CancellationTokenSource, so the caller owns cancellation and can
    /// stop the returned task. It also takes a CultureInfo, which suits localized status text from
    /// the Strings resources. Install reports failure through its string result, empty meaning no
    /// error, rather than by throwing, and passes details back through the out parameter. Progress
    /// and failures during a run arrive through the DownloadProgressChanged, PackageUpdate and
    /// ExceptionOccurred events, so subscribe before starting Download or Install.
    /// </summary>
    public interface IAutoUpdater
    {
        #region DATA_MEMBERS

        /// <summary>
        /// Gets the available updates.
        /// </summary>
        IList<AutoUpdateDBEntry> AvailableUpdates { get; }

        /// <summary>
        /// Gets the databases added string. This string
        /// is html formatted for use in viewer
        /// </summary>
        string DatabasesToAddString { get; }

        /// <summary>
        /// Gets the databases to delete string. This string
        /// is html formatted for use in viewer
        /// </summary>
        string DatabasesToDeleteString { get; }

        /// <summary>
        /// Error message from the package downloaded from the H2O Server ( do not use unless error messages
        ///  are returned )
        /// </summary>
        string LastErrorMessage { get; }

        /// <summary>
        /// Gets a value indicating whether this patch
        /// requires a software update.
        /// </summary>
        bool RequiresSoftwareUpdate { get; }

        /// <summary>
        /// Gets a value indicating whether this patch
        /// has patch updates that require a software update.
        /// </summary>
        bool HasPatchUpdate { get; }

        /// <summary>
        /// Gets if the Master List is null
        /// </summary>
        bool IsMasterListNull { get; }

        /// <summary>
        /// Gets the total updates.
        /// </summary>
        int TotalUpdates { get; }

        /// <summary>
        /// Gets or sets a value indicating whether to force update.
        /// </summary>
        bool ForceUpdate { get; set; }

        #endregion

        #region ACTIVITIES

        /// <summary>
        /// Check web server if updates are available. Checks if the software
        /// is up to date. Does not check for databases updates.
        /// </summary>
        /// <returns>true if update available</returns>
        bool IsUpdateAvailable();

        /// <summary>
        /// Sends the update request.
        /// </summary>
        /// <returns>
        /// true if all DBS Up to date, null if there is a network problem
        /// </returns>
        bool? SendUpdateRequest();

        /// <summary>
        /// Download file from web server and put into a temp directory.
        /// </summary>
        /// <returns>A task</returns>
        Task Download(CancellationTokenSource cancellationTokenSource, CultureInfo cultureInfo);

        /// <summary>
        /// Install updates to appropriate directories. Cleans up the temp
        /// directory. Returns a message if inforemly is out of sync.
        /// </summary>
        /// <returns>Returns empty string if no error or an error message</returns>
        string Install( out UpdateDetails updateDetails );

        /// <summary>
        /// Determines whether [is update package ready].
        /// </summary>
        /// <returns></returns>
        bool IsUpdatePackageReady();

        /// <summary>
        /// Notifies progress during package download
        /// </summary>
        event DownloadProgressChangedEventHandler DownloadProgressChanged;

        /// <summary>
        /// Notifies when an exception occurs during an update
        /// </summary>
        event EventHandler<EventArgs> ExceptionOccurred;

        /// <summary>
        /// Notifies progress during installation of package
        /// </summary>
        event EventHandler<PackageUpdateEventArgs> PackageUpdate;

        /// <summary>
        /// Stores last updated database names in programdata 
        /// </summary>
        void StoreUpdatedDatabases();

        /// <summary>
        /// Determines and returns if the internet is reachable
        /// </summary>
        /// <returns></returns>
        bool IsInternetReachable();

        #endregion
    }
}
