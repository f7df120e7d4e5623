/*
 * Runs the example twice as its own process with GMW_SELFTEST set to 1: once as a client, and once
 * with -nographics as a server. It checks that each self-test stage reports every check passing
 * and that no FAIL or error line appears.
 */
using Xunit;

namespace GuildyMcWarface.Tests
{
    public class SelfTestTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheSelfTestPassesOnAClientAndOnAServer(bool dedicated)
        {
            string log = dedicated ? World.RunExample(null, "1", "-nographics") : World.RunExample(null, "1");
            Assert.Contains(dedicated ? "on this server" : "on this client", log);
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
