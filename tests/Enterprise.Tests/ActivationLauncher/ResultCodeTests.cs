/*
 * Table tests that give ActivationModel hand-written collaborators: a registration service
 * returning a fixed reply, or a licence library returning a fixed result. Each case compares the
 * exact message of the thrown Exception with the Strings resource, formatted with the reply code
 * where the message has one. UserRegistrationRules supplies a complete set of registration
 * details, which the activation job tests also use, and checks when IsOKToSave holds.
 */
using System;
using ActivationLauncher;
using ActivationLauncher.Properties;
using Activation;
using SoldaTix;
using Xunit;

namespace Enterprise.Tests.ActivationLauncher
{
    /// <summary>
    /// How the registration service's reply codes and the licence library's results end.
    /// </summary>
    [Collection("ActivationLauncher")]
    public class ResultCodeTests
    {
        /// <summary>
        /// Looks up the resource text by key and, when a code is given, puts it in the text's {0};
        /// for example, InvalidAUINumber with 11 yields that message with 11 in place of {0}.
        /// </summary>
        private static string Message(string key, int? code)
        {
            var text = Strings.ResourceManager.GetString(key);
            return code == null ? text : string.Format(text, code);
        }

        /// <summary>
        /// The rows read as follows. Code 0 with a licence key still ends in the invalid-key
        /// message, and 13 means already used. Codes 11, 14 and 15 share the AUI message with their
        /// own number, and another number such as 7 gives ActivationFailed with it. A first field
        /// that is not a number gives 98, and a reply with two fields instead of three gives 99.
        /// </summary>
        [Theory]
        [InlineData("0|LICENCE-KEY|", "LicenseKeyInvalidLicenseKey", null)]
        [InlineData("13||", "LicenseKeyAlreadyUsed", null)]
        [InlineData("11||", "InvalidAUINumber", 11)]
        [InlineData("14||", "InvalidAUINumber", 14)]
        [InlineData("15||", "InvalidAUINumber", 15)]
        [InlineData("7||", "ActivationFailed", 7)]
        [InlineData("x||", "ActivationFailed", 98)]
        [InlineData("0|LICENCE-KEY", "ActivationFailed", 99)]
        public void EveryServiceReplyEndsRefused(string reply, string key, int? code)
        {
            // The reply is split on '|' into the array RegisterProduct returns, so "13||" becomes
            // "13", "" and "".
            var model = new ActivationModel(new ElevatedXdbmgrWrapper(), new ReplyingRegistration(reply.Split('|')), new BrowserLauncher(),
                ActivationStatus.WombatProductCode, "Test product", "CBO1", EApplicationType.Wombat);

            // The registration code, AUI number, details and manager are empty or null, since
            // ReplyingRegistration ignores its arguments. Assert.Throws demands exactly Exception,
            // not a subclass.
            var error = Assert.Throws<Exception>(() => model.ActivateUsingWebService(ActivationStatus.WombatProductCode, "", "", null, null));

            Assert.Equal(Message(key, code), error.Message);
        }

        /// <summary>
        /// Each licence library result maps to its own message; a raw 0 result gives the
        /// invalid-key message.
        /// </summary>
        [Theory]
        [InlineData(ElevatedXdbmgrWrapper.ERegistrationResult.OcxNotRegistered, "LicenseKeyOcxNotRegistered")]
        [InlineData(ElevatedXdbmgrWrapper.ERegistrationResult.TransferCodeError, "LicenseKeyTransferCode")]
        [InlineData(ElevatedXdbmgrWrapper.ERegistrationResult.BadUpgrade, "LicenseKeyBadUpgrade")]
        [InlineData((ElevatedXdbmgrWrapper.ERegistrationResult)0, "LicenseKeyInvalidLicenseKey")]
        public void LicenceLibraryRefusalsHaveTheirMessage(ElevatedXdbmgrWrapper.ERegistrationResult result, string key)
        {
            var model = new ActivationModel(new AnsweringXdbmgr(result), new ProductRegistration(), new BrowserLauncher(),
                ActivationStatus.WombatProductCode, "Test product", "CBO1", EApplicationType.Wombat);

            // AnsweringXdbmgr returns the row's result for any key, so only the mapping from
            // result to message is tested.
            var error = Assert.Throws<Exception>(() => model.ActivateManually("1234-5678-9012-3456"));

            Assert.Equal(Message(key, null), error.Message);
        }
    }

    /// <summary>
    /// Which registration details may be saved.
    /// </summary>
    [Collection("ActivationLauncher")]
    public class UserRegistrationRules
    {
        /// <summary>
        /// Sets every field IsOKToSave requires to a valid value; the activation job tests also use
        /// it to save and reload details.
        /// </summary>
        internal static void Fill(UserRegistrationInfo info)
        {
            info.FirstName = "Jane";
            info.LastName = "Doe";
            info.Company = "Paints Ltd";
            info.Address1 = "1 Main St";
            info.City = "Springfield";
            info.State = "IL";
            info.PostalCode = "62701";
            info.Country = "US";
            info.Email = "jane@example.com";
        }

        /// <summary>
        /// null clears nothing, a field name clears that one field, and "all required" clears all
        /// nine. A single blank field blocks saving, while all nine blank is accepted as no details
        /// at all.
        /// </summary>
        [Theory]
        [InlineData(null, true)]
        [InlineData("FirstName", false)]
        [InlineData("LastName", false)]
        [InlineData("Company", false)]
        [InlineData("Address1", false)]
        [InlineData("City", false)]
        [InlineData("State", false)]
        [InlineData("PostalCode", false)]
        [InlineData("Country", false)]
        [InlineData("Email", false)]
        [InlineData("all required", true)]
        public void EveryRequiredFieldOrNoneMustBeFilled(string cleared, bool okToSave)
        {
            var info = UserRegistrationInfo.Load();
            Fill(info);
            foreach (var name in new[] { "FirstName", "LastName", "Company", "Address1", "City", "State", "PostalCode", "Country", "Email" })
            {
                if (cleared == name || cleared == "all required")
                {
                    // Set by reflection from the row's name to a single space, so the rule under
                    // test must treat whitespace-only text as empty.
                    typeof(UserRegistrationInfo).GetProperty(name).SetValue(info, " ");
                }
            }

            Assert.Equal(okToSave, info.IsOKToSave);
        }

        [Fact]
        public void AnInvalidEmailAddressCannotBeSaved()
        {
            var info = UserRegistrationInfo.Load();
            Fill(info);
            // Every other field stays valid, so only the missing @ can make IsOKToSave false.
            info.Email = "jane.example.com";

            Assert.False(info.IsOKToSave);
        }
    }
}
