using Localization;
using Xunit;

namespace GalveTec.Tests
{
    public class StringTableTests
    {
        [Fact]
        public void AccessorsReadTheBlankPlaceholderBlockWithoutThrowing()
        {
            Assert.Equal(45, StringTable.CachedString0().Length);
            Assert.Equal(string.Empty, StringTable.CommandTerminator());
        }
    }
}
