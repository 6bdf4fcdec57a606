/*
 * Checks that SimpleAES round-trips text, including empty and non-ASCII text, through
 * EncryptToString and DecryptString, and that it rejects text it did not produce.
 */
using System;
using System.Security.Cryptography;
using SoldaTix.Utility;
using Xunit;

namespace Enterprise.Tests.SoldaTix
{
    public class SimpleAESTests
    {
        [Theory]
        [InlineData("ftp-user")]
        [InlineData("P4ss wörd!")]
        [InlineData("")]
        public void StoredTextDecryptsToWhatWasEncrypted(string plainText)
        {
            // Decrypting with a separate instance shows that nothing from the encrypting instance
            // is needed. Even empty text must not be stored as itself.
            string stored = new SimpleAES().EncryptToString(plainText);

            Assert.NotEqual(plainText, stored);
            Assert.Equal(plainText, new SimpleAES().DecryptString(stored));
        }

        [Fact]
        public void TextItDidNotEncryptIsRejected()
        {
            Assert.ThrowsAny<Exception>(() => new SimpleAES().DecryptString("not encrypted"));
            Assert.ThrowsAny<CryptographicException>(() => new SimpleAES().DecryptString(Convert.ToBase64String(new byte[16])));
        }
    }
}
