/*
 * Downloads an update package asynchronously with WebClient and relays its progress events under
 * this object as sender. A completion flag is set when the transfer ends. The downloaded archive
 * is then extracted with a password into a fixed temp folder, and that folder is handed to
 * MrUpdate to install. DownloadPackage stores the target path that the completion handler deletes
 * if the transfer failed or was cancelled. PackageUpdate subscriptions go directly onto MrUpdate.
 * BuildNewCdDat and RemoveDatabases pass straight through to it.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Ionic.Zip;
using NLog;
using ZipManager;

namespace VALNEVIKDatabasePackager
{
	public class PackageInstaller : IDisposable
	{
		private readonly ZipUtils _zipUtils;
		private readonly MrUpdate _mrUpdate;

		public bool IsDownloadComplete { get; private set; }

		/// <summary>
		/// The accessors attach handlers to MrUpdate itself, so its events reach subscribers
		/// without passing through this class.
		/// </summary>
		public event EventHandler<PackageUpdateEventArgs> PackageUpdate
		{
			add { _mrUpdate.PackageUpdate += value; }
			remove { _mrUpdate.PackageUpdate -= value; }
		}

		public event DownloadProgressChangedEventHandler DownloadProgressChanged;

		public PackageInstaller()
		{
			_zipUtils = new ZipUtils();
			_mrUpdate = new MrUpdate();
			_client = new WebClient();
			// Both handlers are attached once here, so every later DownloadPackage call on this
			// instance reports through them.
			_client.DownloadProgressChanged += ClientOnDownloadProgressChanged;
			_client.DownloadFileCompleted += ClientOnDownloadFileCompleted;
		}

		private void ClientOnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			if (DownloadProgressChanged != null)
			{
				// Passes this object as sender in place of the WebClient, so listeners never see
				// the client.
				DownloadProgressChanged(this, e);
			}
		}

		private void ClientOnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// A failed or cancelled download deletes its partial file, so it is never taken for
			// the package.
			if (e.Error != null || e.Cancelled)
			{
				if (e.Error != null)
				{
					Log.Error(e.Error, "Package download failed");
				}
				// Reads the path saved by DownloadPackage, so DownloadPackage must have stored it
				// before this handler runs.
				File.Delete(_downloadPath);
			}
			// Set on success, failure and cancellation alike, so it only marks that the transfer
			// ended; after failure or cancellation the file has been deleted.
			IsDownloadComplete = true;
		}

		public void CancelDownload()
		{
			// A cancelled transfer still raises the completion handler with Cancelled set, which
			// deletes the partial file.
			_client.CancelAsync();
		}

		/// <summary>
		/// Downloads an online Auto Updates package.
		/// </summary>
		/// <param name="packagName">URI of the package</param>
		/// <param name="downloadPath">The full path where to save the downloaded file locally</param>
		public void DownloadPackage(string packagName, string downloadPath)
		{
			_downloadPath = downloadPath;
			_client.DownloadFileAsync(new Uri(packagName), downloadPath);
		}

		/// <summary>
		/// Install an online package.
		/// </summary>
		/// <param name="packageUrl">URI of the package</param>
		/// <param name="filename">Downloaded file path</param>
		public UpdateDetails InstallPackage(string packageUrl, string filename, IList<AuDeployablePart> availableUpdates, string password, bool requiresSoftwareUpdate, bool valnevikRequiresRestart)
		{
			try
			{
				// Every install extracts into the same folder under the system temp path.
				string tempPath = Path.Combine(Path.GetTempPath(), "VALNEVIKAutoUpdates");

				// Extract downloaded huge package
				ExtractPackage(filename, tempPath, password);

				return _mrUpdate.InstallUpdates(tempPath, availableUpdates, requiresSoftwareUpdate, valnevikRequiresRestart);

			}
			catch (Exception ex)
			{
				Log.Error(ex, "Unable to install: " + packageUrl);
			}
			// Any failure in extraction or installation is logged with the package URL, and the
			// caller gets null instead of an exception.
			return null;
		}

		void ExtractPackage(string fileName, string tempPath, string password)
		{
			// Existing files are overwritten silently, so leftovers from an earlier extraction
			// into the same folder are replaced.
			_zipUtils.ExtractFiles(fileName, tempPath, password, ExtractExistingFileAction.OverwriteSilently);
		}

		public void BuildNewCdDat(List<AuDeployablePart> allInstalledDbList, int cbo)
		{
			_mrUpdate.BuildNewCdDatFile(allInstalledDbList, cbo);
		}

		public void RemoveDatabases(List<AuDeployablePart> deleteList)
		{
			_mrUpdate.RemoveDatabses(deleteList);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			_client.Dispose();
			_client = null;
		}

		#region CLASS FIELDS

		private static readonly Logger Log = LogManager.GetCurrentClassLogger();
		private WebClient _client;
		private string _downloadPath;

		#endregion CLASS FIELDS
	}
}
