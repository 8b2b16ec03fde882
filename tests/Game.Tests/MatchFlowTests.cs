/*
 * Runs ranked searches and campaign matches to their end and checks the lobby, the network state
 * and the rewards saved on the server. ListedMatches searches the matchmaking service from a
 * separate NetworkMatch object, as another player would, and StartRankedSearch waits until the
 * player holds a lobby slot. StartCampaignBattle adds the play scene and starts the battle from
 * the campaign menu. The tests cover the idle timeout, a failed join, a win on time, a loss by
 * leaving, and the host's notices in the lobby.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using Xunit;

namespace Game.Tests
{
    public class MatchFlowTests
    {
        static GameHarness ReturningPlayer()
        {
            var game = new GameHarness(boot: false);
            game.ServerUpdatePlayer("\"tutorial_completed\":true");
            Program.Boot();
            game.UntilProfileLoaded();
            return game;
        }

        static GameObject Gui(string path) { return GUIManager.instance.transform.Find(path).gameObject; }

        // What another player's search finds in the matchmaking service.
        static List<MatchDesc> ListedMatches()
        {
            List<MatchDesc> found = null;
            // The callback stores what it finds, and the wait below ends when it has run, or fails
            // after one second.
            new GameObject("OtherPlayer").AddComponent<NetworkMatch>().ListMatches(0, 20, string.Empty, r => found = r.matches);
            GameHarness.Until(() => found != null, 1f, "the match list");
            return found;
        }

        static void StartRankedSearch()
        {
            Assert.True(UICamera.Click(Gui("MainMenu/Battle")));
            // The player holds a slot only once the lobby is hosted, so this wait also means that
            // the player's own match is being hosted.
            GameHarness.Until(() => NGNetworkManager.instance.lobbySlots.Any(s => s != null), 5f, "the player seated in the hosted lobby");
        }

        static void StartCampaignBattle(int index)
        {
            GameHarness.CreatePlayScene();
            Assert.True(UICamera.Click(Gui("MainMenu/CampaignButton")));
            Assert.True(UICamera.Click(Gui("MainMenu/Campaign/Scroll/Grid").GetComponentsInChildren<CampaignItem>(true).Single(i => i.m_BattleId == index).gameObject));
            Assert.True(UICamera.Click(Gui("MainMenu/Campaign/Battle")));
            GameHarness.Until(() => MatchManager.instance != null && MatchManager.instance.matchStarted, 60f, "the campaign match");
        }

        [Fact]
        public void RankedSearchHostsAListedMatchThatWaitsForAnOpponentUntilTheIdleTimeout()
        {
            using (var game = ReturningPlayer())
            {
                StartRankedSearch();
                // 100 seconds with no opponent is not yet the idle timeout, so the search is still
                // waiting.
                EngineLoop.Run(100f);

                Assert.Equal(GUIManager.Panel.Lobby, GUIManager.CurrentPanel);
                Assert.True(GUIManager.instance.connectingScreen.activeSelf);
                Assert.Null(MatchManager.instance);
                MatchDesc listed = Assert.Single(ListedMatches());
                // The name joins "v", the server version, "--" and the player's name; a player
                // named Rookie would list as "v" + version + "--Rookie".
                Assert.Equal("v" + NGNetworkManager.serverVersion + "--" + ProfileManager.m_PlayerName, listed.name);
                Assert.Equal(1, listed.currentSize);
                Assert.Equal(2, listed.maxSize);

                // Up to 25 more seconds are allowed for the idle timeout to send the player back
                // to the main menu.
                GameHarness.Until(() => GUIManager.CurrentPanel == GUIManager.Panel.MainMenu, 25f, "the idle timeout");
                Assert.Null(NGNetworkManager.instance.backDelegate); // the way out ran to its end with no match to score
                Assert.False(GUIManager.instance.connectingScreen.activeSelf);
                Assert.False(NetworkServer.active);
                // Leaving also stops the server and removes the listing, so a search now finds
                // nothing.
                Assert.Empty(ListedMatches());
            }
        }

        [Fact]
        public void ASearchThatFailsToJoinTheListedMatchHostsItsOwn()
        {
            using (var game = ReturningPlayer())
            {
                // Another player's match is listed, but its host can't be reached from here.
                var request = new CreateMatchRequest { name = "v" + NGNetworkManager.serverVersion + "--Other", size = 2, advertise = true };
                // Passing null as the callback ignores the reply, since only the listing matters
                // here.
                new GameObject("OtherHost").AddComponent<NetworkMatch>().CreateMatch(request, null);
                StartRankedSearch();

                // After the failed join the search is no longer joining and stays in the lobby
                // with its own match.
                Assert.False(NGNetworkManager.instance.joining);
                Assert.Equal(GUIManager.Panel.Lobby, GUIManager.CurrentPanel);
            }
        }

        [Fact]
        public void CampaignMatchRunningOutOfTimeWithTheLeadIsWonAndItsRewardsSaved()
        {
            using (var game = ReturningPlayer())
            {
                StartCampaignBattle(1);
                Assert.Equal(100, MatchManager.instance.team0score);
                Assert.Equal(80, MatchManager.instance.team1score);
                // Team 0 leads 100 to 80 when the clock runs out, so the match ends as a win.
                MatchManager.instance.endTime = Time.realtimeSinceStartup; // the battle clock runs out now

                GameHarness.Until(() => GUIManager.CurrentPanel == GUIManager.Panel.VictoryScreen, 5f, "the victory screen");
                EngineLoop.Run(0.5f);
                Assert.False(NetworkServer.active);
                var player = game.ServerGet("/player");
                Assert.Equal(35, (int)player["xp"]);
                // A win adds 35 XP, 100 gold to the 1000 and one silver key to the 3, and the
                // campaign moves on one battle.
                Assert.Equal(1100, (int)player["gold"]);
                Assert.Equal(4, (int)player["silver_keys"]);
                // The golden keys stay at the one a new player starts with.
                Assert.Equal(1, (int)player["golden_keys"]);
                Assert.Equal(1, (int)player["campaign_progress"]);
            }
        }

        [Fact]
        public void LeavingAMatchByTheBackButtonLosesIt()
        {
            using (var game = ReturningPlayer())
            {
                StartCampaignBattle(1);
                Assert.True(UICamera.Click(Gui("InGame/Back")));

                // Leaving shows the defeat screen at once, with no waiting.
                Assert.Equal(GUIManager.Panel.DefeatScreen, GUIManager.CurrentPanel);
                EngineLoop.Run(0.5f);
                Assert.False(NetworkServer.active);
                var player = game.ServerGet("/player");
                // A loss adds only 5 XP and leaves the gold, keys and campaign progress as they
                // were.
                Assert.Equal(5, (int)player["xp"]);
                Assert.Equal(1000, (int)player["gold"]);
                Assert.Equal(3, (int)player["silver_keys"]);
                Assert.Equal(0, (int)player["campaign_progress"]);
            }
        }

        [Theory]
        [InlineData("kick", false)]
        [InlineData("join refused", false)]
        [InlineData("join accepted", true)]
        public void HostsNoticeReachesThePlayerInTheLobby(string notice, bool staysInLobby)
        {
            using (var game = ReturningPlayer())
            {
                StartRankedSearch();
                // Single fails unless exactly one connection exists, the player's own one to the
                // match they host.
                NetworkConnection toPlayer = NetworkServer.connections.Single();
                if (notice == "kick")
                    NGNetworkManager.instance.KickPlayer(toPlayer);
                else
                    NGNetworkManager.instance.JoinPlayer(toPlayer, staysInLobby ? 1 : 0);
                // One frame lets the notice reach the player's client.
                EngineLoop.Step();

                Assert.Equal(staysInLobby ? GUIManager.Panel.Lobby : GUIManager.Panel.MainMenu, GUIManager.CurrentPanel);
                // Only an accepted player keeps their client and their lobby slot; a kick or a
                // refusal sends them back to the main menu.
                Assert.Equal(staysInLobby, NetworkClient.active);
                Assert.Equal(staysInLobby, NGNetworkManager.instance.lobbySlots.Any(s => s != null));
            }
        }
    }
}
