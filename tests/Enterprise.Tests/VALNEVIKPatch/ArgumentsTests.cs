/*
 * Checks Arguments. Keys start with -, -- or / and take a value after : or =, or from the next
 * bare word. Surrounding quotes are stripped, and lookup ignores case. A key without a value reads
 * "true", and an unknown key reads null.
 */
using SoldaTix.Utility;
using Xunit;

namespace Enterprise.Tests.VALNEVIKPatch
{
    public class ArgumentsTests
    {
        [Fact]
        public void ParsesColonEqualsFlagsAndBareValues()
        {
            var args = new Arguments(new[] { "-ZipFile:C:\\p.zip", "/mode=\"fast\"", "--Silent", "-name", "'value'", "-last" });

            Assert.Equal("C:\\p.zip", args["zipfile"]);
            Assert.Equal("fast", args["MODE"]);
            Assert.Equal("true", args["silent"]);
            Assert.Equal("value", args["name"]);
            Assert.Equal("true", args["last"]);
            Assert.Null(args["help"]);
        }

        [Fact]
        public void FirstValueWinsAndStrayValuesAreDropped()
        {
            var args = new Arguments(new[] { "stray", "-a:1", "-A:2", "-b", "x", "y" });

            // -A:2 is ignored because -a:1 already holds the key regardless of case. Words before
            // any key, or after a key's value, are dropped.
            Assert.Equal("1", args["a"]);
            Assert.Equal("x", args["b"]);
            Assert.Null(args["stray"]);
            Assert.Null(args["y"]);
        }
    }
}
