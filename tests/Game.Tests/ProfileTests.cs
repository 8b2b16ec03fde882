using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void ProfileLoadsFromTheServerAndANameChangeIsSavedThere()
        {
            using (var game = new GameHarness())
            {
                game.UntilProfileLoaded();
                Assert.Equal(1000, ProfileManager.m_PlayerGold);
                Assert.False(string.IsNullOrEmpty(ProfileManager.m_PlayerId));

                // The name input's change reaches ProfileManager.OnNameChange, as the start joins them.
                LobbyMainMenu.instance.playerNameInput.value = "Rookie";
                GameHarness.Until(() => (string)game.ServerGet("/player")["name"] == "Rookie", 10f, "the saved name");
            }
        }

        [Fact]
        public void ResumingTheAppRenewsTheToken()
        {
            using (var game = new GameHarness())
            {
                game.UntilProfileLoaded();
                string token = ProfileManager.m_ServerToken;

                EngineLoop.SendApplicationPause(false);
                GameHarness.Until(() => ProfileManager.m_ServerToken != token, 10f, "the new token");
                Assert.False(string.IsNullOrEmpty(ProfileManager.m_ServerToken));
            }
        }
    }
}
