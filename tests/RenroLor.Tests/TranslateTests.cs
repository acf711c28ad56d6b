using RenroLor.lang;
using Xunit;

namespace RenroLor.Tests
{
    public class TranslateTests
    {
        [Fact]
        public void Smoke()
        {
            Assert.Equal("Downloading a.jar", Translate.GetTranslation("install.download", "a.jar"));
        }
    }
}
