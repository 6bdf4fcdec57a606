/*
 * Checks AlphaNumericVersion's ordering and parsing. Segments compare as numbers, so 1.9 comes
 * before 1.10, and a prefix comes before its extension. Letters compare without regard to case,
 * and R5 is at most r05. A digit sorts before a letter. Empty, null, doubled dots and hyphens all
 * throw FormatException.
 */
using System;
using VALNEVIKDatabasePackager;
using Xunit;

namespace Enterprise.Tests.VALNEVIKDatabasePackager
{
    public class AlphaNumericVersionTests
    {
        [Theory]
        [InlineData("1.9", "1.10", true)]
        [InlineData("1.10", "1.9", false)]
        [InlineData("2.1", "2.1.1", true)]
        [InlineData("2.1.1", "2.1", false)]
        [InlineData("3.0", "3.0a", true)]
        [InlineData("3.0B", "3.0a", false)]
        [InlineData("R5", "r05", true)]
        [InlineData("7", "A", true)]
        public void LessOrEqual_OrdersSegmentsNumbersAndLetters(string left, string right, bool expected)
        {
            Assert.Equal(expected, AlphaNumericVersion.Parse(left) <= AlphaNumericVersion.Parse(right));
        }

        [Theory]
        [InlineData("")]
        [InlineData(null)]
        [InlineData("1..2")]
        [InlineData("1.2-beta")]
        public void Parse_RejectsWhatIsNoVersion(string version)
        {
            Assert.Throws<FormatException>(() => AlphaNumericVersion.Parse(version));
        }
    }
}
