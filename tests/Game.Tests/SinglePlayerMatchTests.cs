/*
 * Boots the whole game with a default GameHarness. The test expects a new player to enter a
 * tutorial match hosted as a local network server, with the player's squad registered and the
 * in-game panel shown.
 */
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    public class SinglePlayerMatchTests
    {
        [Fact]
        public void NewPlayerBootsIntoTheTutorialMatch()
        {
            using (var game = new GameHarness())
            {
                GameHarness.Until(() => MatchManager.instance != null && MatchManager.instance.matchStarted, 60f, "the match");

                Assert.Equal(MatchType.Tutorial, NGNetworkManager.instance._matchType);
                Assert.True(NetworkServer.active);
                Assert.Contains(Squad.playerInstance, Squad.allInstances);
                Assert.Equal(GUIManager.Panel.InGame, GUIManager.CurrentPanel);
            }
        }
    }
}
