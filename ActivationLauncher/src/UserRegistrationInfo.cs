/*
 * Holds the user's registration details, decides whether they are complete enough to keep, and
 * stores them as XML in a fixed file under the common application data folder. Load returns the
 * stored copy or a fresh instance. Save writes the current values back, creating the folder first
 * if needed. The same properties feed the web registration call in ProductRegistration.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using SoldaTix.Utility;

namespace ActivationLauncher {
    public class UserRegistrationInfo : IUserRegistrationInfo {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UserRegistrationInfo));

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public string Company { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public DateTime PurchaseDate { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string OperatingSystem { get; set; }
        public string AUI { get; set; }

        /// <summary>
        /// Private, so code outside the class gets instances from Load; a fresh instance has its
        /// purchase date set to now.
        /// </summary>
        private UserRegistrationInfo() {
            PurchaseDate = DateTime.Now;
        }

        /// <summary>
        /// Returns true when none of the required fields holds a value. Otherwise first name, last
        /// name, company, first address line, city, state, postal code, country and email must all
        /// be filled, and the email must pass StringUtils' check. Title, second address line and
        /// phone are never required. Example: a form with only a phone number still counts as blank
        /// and returns true.
        /// </summary>
        public bool IsOKToSave {
            get {
                if (StringUtils.IsEmpty(FirstName) && StringUtils.IsEmpty(LastName) && StringUtils.IsEmpty(Company) &&
                    StringUtils.IsEmpty(Address1) && StringUtils.IsEmpty(City) && StringUtils.IsEmpty(State) && StringUtils.IsEmpty(PostalCode) && StringUtils.IsEmpty(Country) && StringUtils.IsEmpty(Email)) {
                    Log.Debug("All required fields are empty, ok to save");
                    return true;
                }
                if (StringUtils.IsEmpty(FirstName)) {
                    Log.Debug("FirstName is empty not ok to save");
                    return false;
                }
                if (StringUtils.IsEmpty(LastName)) {
                    Log.Debug("LastName is empty not ok to save");
                    return false;
                }
                if (StringUtils.IsEmpty(Company)) {
                    Log.Debug("Company is empty not ok to save");
                    return false;
                }
                if (StringUtils.IsEmpty(Address1)) {
                    Log.Debug("Address1 is empty not ok to save");
                    return false;
                }
                if (StringUtils.IsEmpty(City)) {
                    Log.Debug("City is empty not ok to save");
                    return false;
                }
                if (StringUtils.IsEmpty(State)) {
                    Log.Debug("State is empty not ok to save");
                    return false;
                }
                if (StringUtils.IsEmpty(PostalCode)) {
                    Log.Debug("Postal code is empty not ok to save");
                    return false;
                }
                if (StringUtils.IsEmpty(Country)) {
                    Log.Debug("Country is empty not ok to save");
                    return false;
                }
                if (StringUtils.IsEmpty(Email)) {
                    return false;
                }
                if (!StringUtils.IsValidEmailAddress(Email)) {
                    return false;
                }

                Log.Debug("All required fields have a value, ok to save");
                return true;
            }
        }

        public void Save() {
            // Serializes using the runtime type, so a derived instance is written with its own
            // members.
            var serializer = new XmlSerializer(GetType());
            CreatePersistDirectoryIfNotExist();
            // The file is overwritten each time and holds only the latest details.
            using (TextWriter writer = new StreamWriter(GetSerilizationFile())) {
                serializer.Serialize(writer, this);
            }
        }

        /// <summary>
        /// Logs and rethrows if the folder can't be created, so Save stops before opening the file.
        /// </summary>
        private static void CreatePersistDirectoryIfNotExist() {
            if (Directory.Exists(DestinationDirectory)) return;

            Log.Info("Persist directory doesn't exist attempt to create");
            try {
                Directory.CreateDirectory(DestinationDirectory);
                Log.InfoFormat("Persist directory created");
            }
            catch (Exception ex) {
                    Log.Error("Not able to create the persist directory. Can't save UserRegistration info "+ex.Message);
                    throw;
            }
        }

        /// <summary>
        /// Recomputed on each access from the common application data folder and a fixed relative
        /// path.
        /// </summary>
        private static string DestinationDirectory {
            get {
                var documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                return Path.Combine(documentsFolder, @"X-Rite\ColorDesigner\Persist");
            }
        }

        private static string GetSerilizationFile() {
            return Path.Combine(DestinationDirectory, @"Registration.xml");
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public static UserRegistrationInfo Load() {
            // With no saved file, Load returns a fresh instance with empty fields and the current
            // time as purchase date.
            if (!File.Exists(GetSerilizationFile())) {
                return new UserRegistrationInfo();
            }
            
            // A damaged file makes Deserialize throw InvalidOperationException, which Load doesn't
            // catch.
            var serializer = new XmlSerializer(typeof(UserRegistrationInfo));
            using (TextReader reader = new StreamReader(GetSerilizationFile())) {
                var xmlReader = XmlReader.Create(reader);
                return (UserRegistrationInfo) serializer.Deserialize(xmlReader);
            }
        }
    }
}
