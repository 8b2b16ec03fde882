/*
 * Runs the game through GameHarness against its test server and checks the player profile. The
 * profile loads with gold and an id, and a name typed in the lobby is stored on the server. A
 * profile request that fails leaves the game on its loading screen. Resuming the app asks for a
 * new token, and the token stays unchanged when the server refuses.
 */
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
                // The save goes through the server, so the test waits on the server's /player
                // record instead of reading it straight after the assignment.
                GameHarness.Until(() => (string)game.ServerGet("/player")["name"] == "Rookie", 10f, "the saved name");
            }
        }

        [Fact]
        public void AProfileThatFailsToLoadIsNotTakenAsLoaded()
        {
            using (var game = new GameHarness(boot: false))
            {
                // With boot: false nothing has started yet, so the stored player can be set before
                // Program.Boot runs.
                game.ServerUpdatePlayer("\"tutorial_completed\":true,\"gold\":5000");
                Program.Boot();
                // The configs are asked for in the first frame; the network is gone by the profile's turn.
                EngineLoop.Step();
                // From here on, requests go to a loopback port where they are expected to fail.
                NetworkRequestManager.SERVER_URL = "http://127.0.0.1:1";
                EngineLoop.Run(3f);
                Assert.False(ProfileManager.Instance.Loaded);
                Assert.True(GUIManager.instance.loadingScreen.activeSelf);
                Assert.False(TutorialManager.Instance.IsInTutorial());
            }
        }

        [Fact]
        public void ResumingTheAppRenewsTheToken()
        {
            using (var game = new GameHarness())
            {
                game.UntilProfileLoaded();
                // The old token is kept so that the wait can see it change after the resume that
                // SendApplicationPause(false) delivers.
                string token = ProfileManager.m_ServerToken;

                EngineLoop.SendApplicationPause(false);
                GameHarness.Until(() => ProfileManager.m_ServerToken != token, 10f, "the new token");
                Assert.False(string.IsNullOrEmpty(ProfileManager.m_ServerToken));
            }
        }

        [Fact]
        public void ARenewalTheServerRefusesKeepsTheToken()
        {
            using (var game = new GameHarness())
            using (var other = GameServer.Server.Start(0))
            {
                game.UntilProfileLoaded();
                string token = ProfileManager.m_ServerToken;

                // A server that does not know the player answers with an error.
                NetworkRequestManager.SERVER_URL = other.Url;
                EngineLoop.SendApplicationPause(false);
                EngineLoop.Run(1f);
                // Run(1f) gives the refused renewal time to answer, and the token must still be
                // the one from before.
                Assert.Equal(token, ProfileManager.m_ServerToken);
            }
        }
    }
}
