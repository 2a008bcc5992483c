using Xunit;

namespace zalteno.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewInstallShowsFirstRunSetup()
        {
            using var phone = TestApp.Start();
            Assert.StartsWith("== IntierePage", phone.Screen());
            Assert.Contains("[entry CIF]", phone.Screen());
        }
    }
}
