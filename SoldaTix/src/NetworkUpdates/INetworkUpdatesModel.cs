/*
 * Holds network update settings: FTP server, port, download and upload paths, user id, password, a
 * network save path, a remove-from-server flag and an update type. A SimpleAES instance and
 * decrypted user name and password are read-only, and a string-object event reports setting
 * changes.
 */
namespace SoldaTix.NetworkUpdates
{
    using System;
    using Utility;

    /// <summary>
    ///     Interface for the Network Updates model
    /// </summary>
    public interface INetworkUpdatesModel
    {
        string UpdatesFTPDownloadPath { get; set; }

        string UpdatesFTPUploadPath { get; set; }

        string UpdatesFTPUserID { get; set; }

        string UpdatesFTPPassword { get; set; }

        string NetworkSavePath { get; set; }

        bool UpdatesFtpRemoveUpdateFromServer { get; set; }

        SimpleAES SimpleAES { get; }

        string DecryptedPassword { get; }

        string DecryptedUserName { get; }

        NetworkUpdatesModel.NetworkUpdateType UpdatesType { get; set; }

        string UpdatesFTPServer { get; set; }

        int UpdatesFTPPort { get; set; }

        event Action<string, object> NetworkUpdatesSettingChanged;
    }
}
