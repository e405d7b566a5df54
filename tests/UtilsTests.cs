/*
 * Unit tests for the string helpers in Utils: title matching across sequel numbers, wildcard
 * matching, name comparison, unescaping, and logging to a path that can't be opened.
 */
using Xunit;

namespace LorveTro.Tests
{
    public class UtilsTests
    {
        private readonly Utils utils = new Utils();

        [Fact]
        public void SequelMatchesItsSpelledOutNumber()
        {
            // A match scores 100 and a mismatch 0. Digits, Roman numerals and spelled-out numbers
            // count as the same sequel number.
            Assert.Equal(100, utils.TitleMatch("Rocky 2", "Rocky Two"));
            Assert.Equal(100, utils.TitleMatch("Rocky II", "Rocky 2"));
        }

        [Fact]
        public void SequelDoesNotMatchAnotherNumber()
        {
            Assert.Equal(0, utils.TitleMatch("Rocky 2", "Rocky Three"));
            Assert.Equal(0, utils.TitleMatch("Rocky 2", "Rocky 3"));
        }

        [Fact]
        public void WildcardsOutsideBracketsMatchAnythingAndBracketedOnesThemselves()
        {
            Assert.True(utils.Match("Rocky 2", "rocky*", "full"));
            // The star inside brackets matches only a literal star, so axb fails.
            Assert.False(utils.Match("axb", "a[*]b", "full"));
        }

        [Fact]
        public void NamesEndingWithASpaceCompareWithoutError()
        {
            Assert.Equal(0, utils.NameMatch("John ", "Jane "));
            // Trailing spaces must not turn the distance score into NaN.
            Assert.False(float.IsNaN(utils.NameMatchLev("John ", "Jane ")));
        }

        [Fact]
        public void UnescapeKeepsTheTextAfterTheLastEscape()
        {
            Assert.Equal("a b c", utils.UnescapeString("a%20b c"));
            Assert.Equal("plain", utils.UnescapeString("plain"));
        }

        [Fact]
        public void LogThatCannotBeOpenedIsSkipped()
        {
            // There is no assertion. The test passes as long as logging to the unreachable path
            // throws nothing.
            new Utils("/no/such/folder/LorveTro++.log.txt").Log((UpdatedChannel)null, null, "Summary for update of ");
        }
    }
}
