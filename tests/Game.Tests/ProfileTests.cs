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

                LobbyMainMenu.instance.playerNameInput.value = "Rookie";
                ProfileManager.Instance.OnNameChange();
                GameHarness.Until(() => (string)game.ServerGet("/player")["name"] == "Rookie", 10f, "the saved name");
            }
        }
    }
}
