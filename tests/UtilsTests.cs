using Xunit;

namespace LorveTro.Tests
{
    public class UtilsTests
    {
        private readonly Utils utils = new Utils();

        [Fact]
        public void SequelMatchesItsSpelledOutNumber()
        {
            Assert.Equal(100, utils.TitleMatch("Rocky 2", "Rocky Two"));
            Assert.Equal(100, utils.TitleMatch("Rocky II", "Rocky 2"));
        }

        [Fact]
        public void SequelDoesNotMatchAnotherNumber()
        {
            Assert.Equal(0, utils.TitleMatch("Rocky 2", "Rocky Three"));
            Assert.Equal(0, utils.TitleMatch("Rocky 2", "Rocky 3"));
        }
    }
}
