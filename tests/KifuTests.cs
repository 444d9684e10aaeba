using Xunit;

namespace Shogidokoro.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void EngineNameWithSuffix()
        {
            Assert.Equal("AB", new Engine("A", "B", "", "").NameWithSuffix);
        }
    }
}
