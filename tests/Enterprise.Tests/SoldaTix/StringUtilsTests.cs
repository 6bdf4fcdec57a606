/*
 * Checks the shared StringUtils helpers and string extensions. They cover blank tests, matching
 * without case, cutting text at markers, reading numbers the same in any culture, and conversions
 * that throw InvalidCastException on text that is not a number.
 */
using System;
using System.Globalization;
using System.Threading;
using SoldaTix.Utility;
using Xunit;

namespace Enterprise.Tests.SoldaTix
{
    /// <summary>
    /// The string rules the parts share: blanks, comparisons without case, and number reading.
    /// </summary>
    public class StringUtilsTests
    {
        [Theory]
        [InlineData(null, true)]
        [InlineData("", true)]
        [InlineData(" \t", true)]
        [InlineData(" a ", false)]
        public void BlankTextIsEmpty(string text, bool expected)
        {
            // Text of only whitespace counts as empty; text with content between spaces does not.
            Assert.Equal(expected, StringUtils.IsEmpty(text));
        }

        [Fact]
        public void ComparisonsIgnoreCase()
        {
            Assert.True("CF703-1".StartsWithIgnoreCase("cf703"));
            Assert.True(StringUtils.ContainsIqnoreCase("Direct IDD", "idd"));
            // AnyFound is true when any later argument occurs in the first, and AllFound only when
            // all of them do. StringIfStartsWith returns the given replacement when the prefix
            // matches without case, and a null string never starts with anything.
            Assert.True(StringUtils.AnyFound("CFH903-1", "cf705", "cfh903"));
            Assert.False(StringUtils.AllFound("DLE error", "dle", "timeout"));
            Assert.Equal("", "None-title".StringIfStartsWith("none", ""));
            Assert.False(((string)null).StartsWithIgnoreCase("cf"));
        }

        [Fact]
        public void TextIsCutAtMarkers()
        {
            // Between takes the text inside the two markers, and After takes the text after the
            // marker, or an empty string when it is missing. TrimAtCR stops at the carriage
            // return.
            Assert.Equal("10", StringUtils.Between("<*10>g", "<*", ">"));
            Assert.Equal("15", StringUtils.After("ANGL=60 15", " "));
            Assert.Equal("", StringUtils.After("no marker", "="));
            Assert.Equal("folder", StringUtils.LastStringAfterSepearator(@"C:\data\folder", '\\'));
            Assert.Equal("12.5", "12.5\r\nOK".TrimAtCR());
            Assert.Equal("03", StringUtils.Right("C:\\03", 2));
        }

        [Fact]
        public void EnglishNumbersReadTheSameInAnyCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // German culture uses a comma for decimals, so these checks show which readers
                // ignore the current culture. The finally block restores the thread's culture for
                // later tests.
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");

                Assert.Equal(2.5, "2.5".ToDoubleEnglish());
                Assert.Equal(2.5f, "2,5".ToFloat());
                // 2.499 rounds to 2.50 and is written with a dot even under de-DE. The double
                // space in the array text yields no empty element.
                Assert.Equal("2.50", StringUtils.ToStringEnglish2DecimalPlaces(2.499));
                Assert.Equal(new[] { 0.5f, 12f }, StringUtils.ToFloatArray("0,5  12", ' ', CultureInfo.GetCultureInfo("de-DE")));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("abc")]
        [InlineData("")]
        public void TextThatIsNoNumberCannotBeConverted(string text)
        {
            // Empty text fails like letters do for ToFloat and ToInt, while ToIntDefaultZero turns
            // both into 0.
            Assert.Throws<InvalidCastException>(() => StringUtils.ToFloat(text));
            Assert.Throws<InvalidCastException>(() => StringUtils.ToInt(text));
            Assert.Equal(0, StringUtils.ToIntDefaultZero(text));
        }

        [Fact]
        public void UnsetValueReadsAsZeroFloatButIsNoInt()
        {
            // Null differs from empty text here: ToFloat reads it as 0, but ToInt still throws.
            Assert.Equal(0f, StringUtils.ToFloat(null));
            Assert.Throws<InvalidCastException>(() => StringUtils.ToInt(null));
            Assert.Equal(0, StringUtils.ToIntDefaultZero(null));
        }

        [Theory]
        [InlineData("true", true)]
        [InlineData("False", false)]
        [InlineData("1", true)]
        [InlineData("0", false)]
        public void FlagsReadAsWordsOrDigits(string text, bool expected)
        {
            // The digits 1 and 0 read as true and false alongside the words, whose case does not
            // matter.
            Assert.Equal(expected, StringUtils.ToBool(text));
        }
    }
}
