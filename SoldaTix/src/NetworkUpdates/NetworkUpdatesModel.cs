/*
 * Holds the update-transfer settings (server, port, paths, credentials, transfer type) and keeps
 * them as XML under the common application data folder. Load deserializes that file, or returns
 * defaults when it is missing. Each setter stores its value, raises NetworkUpdatesSettingChanged
 * for most settings, and rewrites the whole file. The static _loading flag stops these saves while
 * XmlSerializer fills the object in Load. User name and password are kept as given and read back
 * through SimpleAES decryption.
 */
using log4net;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SoldaTix.Utility;

namespace SoldaTix.NetworkUpdates
{
    public class NetworkUpdatesModel : INetworkUpdatesModel
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NetworkUpdatesModel));

        public enum NetworkUpdateType { Ftp, FileShare }


        /// <summary>
        /// Raised with the property name and new value; the password and NetworkSavePath setters do
        /// not raise it.
        /// </summary>
        public event Action<string, object> NetworkUpdatesSettingChanged;

        private string _userID;
        private string _password;
        private string _downloadPath;
        private string _uploadPath;
        private bool _removeFromServer;
        private string _server;
        private string _networkSavePath;
        private int _port;
        /// <summary>
        /// Static, so saves from every instance are suppressed while any Load is running.
        /// </summary>
        private static bool _loading;
        private NetworkUpdateType _networkUpdateType;
        private readonly SimpleAES _simpleAES = new SimpleAES();

        /// <summary>
        /// Protected, so code outside the class hierarchy gets an instance through Load.
        /// </summary>
        protected NetworkUpdatesModel()
        {
        }

        public SimpleAES SimpleAES => _simpleAES;

        public static NetworkUpdatesModel Load()
        {
            // A missing file yields default field values; nothing is written until a setter runs.
            if (!File.Exists(GetUpdateSettingsFile()))
                return new NetworkUpdatesModel();

            // Needed because XmlSerializer assigns through the public setters, each of which calls
            // Save; without it loading would rewrite the file partway. Finally clears it even when
            // Deserialize throws on bad XML, and that exception reaches the caller.
            _loading = true;
            try
            {
                var serializer = new XmlSerializer(typeof(NetworkUpdatesModel));

                using (TextReader reader = new StreamReader(GetUpdateSettingsFile()))
                {
                    var textReader = XmlReader.Create(reader);
                    // A null result from the serializer falls back to a default instance.
                    return serializer.Deserialize(textReader) as NetworkUpdatesModel ?? new NetworkUpdatesModel();
                }
            }
            finally
            {
                _loading = false;
            }
        }

        public string UpdatesFTPDownloadPath
        {
            get { return _downloadPath; }
            set
            {
                _downloadPath = value;
                NetworkUpdatesSettingChanged?.Invoke("UpdatesFTPDownloadPath", value);
                Save();
            }
        }

        public string UpdatesFTPUploadPath
        {
            get { return _uploadPath; }
            set
            {
                _uploadPath = value;
                NetworkUpdatesSettingChanged?.Invoke("UpdatesFTPUploadPath", value);
                Save();
            }
        }


        /// <summary>
        /// Decrypted on every read from the stored strings.
        /// </summary>
        public string DecryptedPassword => _simpleAES.DecryptString(UpdatesFTPPassword);
        public string DecryptedUserName => _simpleAES.DecryptString(UpdatesFTPUserID);

        public string UpdatesFTPUserID
        {
            get { return _userID; }
            set
            {
                _userID = value;
                NetworkUpdatesSettingChanged?.Invoke("UpdatesFTPUserID", value);
                Save();
            }
        }

        public string UpdatesFTPPassword
        {
            get { return _password; }
            set
            {
                _password = value;
                Save();
            }
        }

        public bool UpdatesFtpRemoveUpdateFromServer
        {
            get { return _removeFromServer; }
            set
            {
                _removeFromServer = value;
                NetworkUpdatesSettingChanged?.Invoke("UpdatesFtpRemoveUpdateFromServer", value);
                Save();
            }
        }

        public NetworkUpdateType UpdatesType
        {
            get { return _networkUpdateType; }
            set
            {
                _networkUpdateType = value;
                NetworkUpdatesSettingChanged?.Invoke("UpdatesType", value);
                Save();
            }
        }

        public string UpdatesFTPServer
        {
            get { return _server; }
            set
            {
                _server = value;
                NetworkUpdatesSettingChanged?.Invoke("UpdatesFTPServer", value);
                Save();
            }
        }

        public int UpdatesFTPPort
        {
            get { return _port; }
            set
            {
                _port = value;
                NetworkUpdatesSettingChanged?.Invoke("UpdatesFTPPort", value);
                Save();
            }
        }

        public string NetworkSavePath
        {
            get { return _networkSavePath; }
            set
            {
                _networkSavePath = value;
                Save();
            }
        }

        /// <summary>
        /// Writes every public read/write property of the runtime type, replacing the file;
        /// get-only members such as SimpleAES and the decrypted values are left out. The Persist
        /// folder must already exist, as nothing here creates it.
        /// </summary>
        private void Save()
        {
            if (_loading) return;

            var serializer = new XmlSerializer(GetType());
            using (TextWriter writer = new StreamWriter(GetUpdateSettingsFile()))
            {
                serializer.Serialize(writer, this);
            }
        }

        private static string DestinationDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                                    @"AlraLio\ColorDesigner\Persist");

        private static string GetUpdateSettingsFile()
        {
            return Path.Combine(DestinationDirectory, "UpdateSettings.xml");
        }


        /// <summary>
        /// Errors are logged and swallowed; deleting a file that is absent from an existing folder
        /// is not an error.
        /// </summary>
        public static void DeleteSettingsFile()
        {
            try
            {
                File.Delete(GetUpdateSettingsFile());
            }
            catch (Exception ex)
            {
                Log.Error("Could not delete the settings file. " + ex.Message, ex);
            }
        }
    }
}
