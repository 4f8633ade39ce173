using MatchRemoveGame2NameSpace;
using Xunit;

namespace MatchRemoveGame2.Tests
{
    [Collection("Game")]
    public class SmokeTests
    {
        readonly GameFixture fixture;

        public SmokeTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void MainMenuShows()
        {
            fixture.Show(new PhoneMainMenuScreen());
            fixture.Seconds(1);
            Assert.NotNull(fixture.Top<PhoneMainMenuScreen>());
        }
    }
}
