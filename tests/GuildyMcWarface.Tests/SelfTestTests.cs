using Xunit;

namespace GuildyMcWarface.Tests
{
    public class SelfTestTests
    {
        [Theory]
        [InlineData("--seconds")]
        [InlineData("-nographics")]
        public void TheSelfTestPassesOnAClientAndOnAServer(string mode)
        {
            string log = mode == "-nographics" ? World.RunExample(null, "1", mode) : World.RunExample(null, "1");
            Assert.Contains("selftest prefabs: 12 of 12 resolve", log);
            Assert.Contains("selftest hammer: 12 of 12 pieces in the hammer's table", log);
            Assert.Contains("selftest spawn end: 12 of 12 pieces spawned and woke", log);
            Assert.Contains("selftest outpost end: 12 of 12 checks OK", log);
            Assert.Contains("selftest capture end: 13 of 13 checks OK", log);
            Assert.DoesNotContain("FAIL", log);
            Assert.DoesNotContain("[Error", log);
        }
    }
}
