using HardwareInfo.Utils;
using Xunit;

namespace HardwareInfo.Tests
{
    public class StartArgsTests
    {
        [Fact]
        public void GetInnerTakesTheValueAfterAnArgument()
        {
            var parser = new StartArgsParser(new[] { "--pairkey", "abc", "--result", "True" });

            Assert.True(parser.HasInner("--result"));
            Assert.Equal("abc", (string)parser.GetInner("--pairkey").Take());
            Assert.Equal(new[] { "abc", "--result" }, System.Array.ConvertAll(parser.GetInner("--pairkey").Take(2), a => (string)a));
        }
    }
}
