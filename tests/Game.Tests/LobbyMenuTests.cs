/*
 * Clicks through the lobby menus of a player who has done the tutorial and compares what is shown
 * with the server record. ReturningPlayer writes the extra fields on the server before the boot
 * and waits for the profile. Battle and Row read the campaign list and the leaderboard rows, and
 * StartBattle adds the play scene and waits until the campaign match has started. The tests cover
 * the campaign list and its typing effect, battle results and rewards, the leaderboard window and
 * the tab switching.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LobbyMenuTests
    {
        static GameHarness ReturningPlayer(string fields = null)
        {
            var game = new GameHarness(boot: false);
            // Fields are joined after the tutorial flag, e.g. "\"campaign_progress\":3" gives
            // "\"tutorial_completed\":true,\"campaign_progress\":3".
            game.ServerUpdatePlayer("\"tutorial_completed\":true" + (fields == null ? "" : "," + fields));
            Program.Boot();
            game.UntilProfileLoaded();
            return game;
        }

        static GameObject Gui(string path)
        {
            return GUIManager.instance.transform.Find(path).gameObject;
        }

        static CampaignItem Battle(int index)
        {
            // Passing true also finds items under inactive objects, so locked battles and battles
            // off screen can be matched by id.
            return Gui("MainMenu/Campaign/Scroll/Grid").GetComponentsInChildren<CampaignItem>(true).Single(i => i.m_BattleId == index);
        }

        static string Label(string path)
        {
            return Gui(path).GetComponent<UILabel>().text;
        }

        /// <summary>A leaderboard row's position, name and score as shown, or null when it shows nothing.</summary>
        static string[] Row(string path)
        {
            string[] labels = { "Position", "Name", "Score" };
            Transform row = Gui("MainMenu/Leaderboard/" + path).transform;
            // A row with no player has its Name label turned off, and that is how an empty row is
            // told apart.
            if (!row.Find("Name").gameObject.activeInHierarchy)
                return null;
            return labels.Select(l => row.Find(l).GetComponent<UILabel>().text).ToArray();
        }

        /// <summary>Picks the battle in the open campaign menu, starts it and waits for the match.</summary>
        static void StartBattle(int index)
        {
            // The scene objects have to exist before the match starts, because the match uses the
            // cameras and markers by name.
            GameHarness.CreatePlayScene();
            Assert.True(UICamera.Click(Battle(index).gameObject));
            Assert.True(UICamera.Click(Gui("MainMenu/Campaign/Battle")));
            GameHarness.Until(() => MatchManager.instance != null && MatchManager.instance.matchStarted, 60f, "the campaign match");
            // One more frame after matchStarted lets the screen switch to the in-game panel before
            // it is checked.
            EngineLoop.Step();
        }

        [Fact]
        public void PickingAnUnlockedCampaignBattleStartsItsMatch()
        {
            using (var game = ReturningPlayer("\"campaign_progress\":3"))
            {
                Assert.True(UICamera.Click(Gui("MainMenu/CampaignButton")));
                // With three battles done, the next one, battle 4, is selected on opening and
                // battle 5 is locked.
                Assert.True(CampaignItem.m_SelectedItem == Battle(4));
                Assert.True(Battle(5).IsLocked());

                // An earlier battle can still be played after it has been done.
                StartBattle(3);
                Assert.Equal("Breakout", Label("CampaignConnectingScreen/Name"));
                MatchManager match = MatchManager.instance;
                Assert.Equal(MatchType.CampaignMatch, NGNetworkManager.instance._matchType);
                Assert.Equal(3, MatchManager.m_CampaignBattleData.BattleIndex);
                Assert.Equal(120, match.team1score);
                Assert.Equal(100, match.team0score);
                // The time left is read after the start, so it is only checked within a range and
                // not for an exact value.
                Assert.InRange(match.totalTimeLeft, 121, 150);
                Assert.Equal("Cpt. Vogel", match.team1name);
                Assert.Equal(GUIManager.Panel.InGame, GUIManager.CurrentPanel);
                Assert.False(Gui("BottomMenu").activeSelf);
            }
        }

        [Fact]
        public void ClosingTheCampaignWhileABattleNameIsTypedTypesItAgainOnReopening()
        {
            using (var game = ReturningPlayer("\"campaign_progress\":3"))
            {
                Assert.True(UICamera.Click(Gui("MainMenu/CampaignButton")));
                // 0.12 seconds is early in the typing effect, so the panel closes while the battle
                // name is still only partly typed.
                EngineLoop.Run(0.12f);
                Assert.True(UICamera.Click(Gui("MainMenu/Campaign/Close")));
                Assert.True(UICamera.Click(Gui("MainMenu/CampaignButton")));
                EngineLoop.Run(2f);
                // After two seconds both labels hold their full text, so the typing started again
                // and did not stay cut off.
                Assert.Equal(Battle(4).m_BattleTitle, Battle(4).m_BattleTitleLabel.text);
                Assert.Equal(Battle(4).m_BattleName, Battle(4).m_BattleNameLabel.text);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AWonOrLostCampaignBattleShowsItsResultsAndRewards(bool win)
        {
            using (var game = ReturningPlayer())
            {
                Assert.True(UICamera.Click(Gui("MainMenu/CampaignButton")));
                StartBattle(1);
                if (win)
                    MatchManager.instance.RemoveTeamPoints(1, MatchManager.instance.team1score);
                else
                    Assert.True(UICamera.Click(Gui("InGame/Back")));
                GameHarness.Until(() => Gui("Results").activeInHierarchy, 10f, "the results");

                Assert.Equal(win ? "VICTORY" : "DEFEAT", Label("Results/Result"));
                // A win gives 35 XP and a loss 5 XP.
                Assert.Equal(win ? "+35 XP" : "+5 XP", Label("Results/XP"));
                Assert.Equal(win, Gui("Results/Grid/Gold").activeSelf);
                Assert.Equal(win, Gui("Results/Grid/SilverKeys").activeSelf);
                Assert.False(Gui("Results/Grid/Medals").activeSelf);
                if (win)
                {
                    // Gold still shows the starting 1000 here, and the reward is added later by
                    // the count-up.
                    Assert.Equal("1000", Label("Results/Grid/Gold/Value"));
                    Assert.Equal("+100 Gold", Label("Results/Grid/Gold/Reward"));
                    Assert.Equal("+1 Silver Key", Label("Results/Grid/SilverKeys/Reward"));
                }

                EngineLoop.Run(3.5f);
                // After 3.5 seconds the XP line has been cleared and moved into the rank bar.
                Assert.Equal(string.Empty, Label("Results/XP"));
                Assert.Equal("LEVEL 1", Label("Results/Rank/Label"));
                // Still level 1: 35 XP fills 0.35 of the bar and 5 XP fills 0.05, compared to
                // three decimals.
                Assert.Equal(win ? 0.35f : 0.05f, Gui("Results/Rank/Bar").GetComponent<UISprite>().fillAmount, 3);
                if (win)
                    Assert.Equal("1100", Label("Results/Grid/Gold/Value"));
                // The save reaches the server after the screen updates, so the test waits until
                // the XP stored matches.
                GameHarness.Until(() => (int)game.ServerGet("/player")["xp"] == (win ? 35 : 5), 10f, "the saved result");
                var saved = game.ServerGet("/player");
                Assert.Equal(win ? 1100 : 1000, (int)saved["gold"]);
                // The player starts with 3 silver keys, and a win adds one.
                Assert.Equal(win ? 4 : 3, (int)saved["silver_keys"]);
                // Campaign progress moves on only after a win.
                Assert.Equal(win ? 1 : 0, (int)saved["campaign_progress"]);

                Assert.True(UICamera.Click(Gui("Results/Continue")));
                Assert.False(Gui("Results").activeInHierarchy);
            }
        }

        [Theory]
        [InlineData(699, false)]
        [InlineData(700, true)]
        public void TheLeaderboardListsThePlayerAndShowsTheirPositionFromTheRankedLevel(int xp, bool ranked)
        {
            // 700 XP is the first value at which the player can play ranked; 699 is one below it.
            using (var game = ReturningPlayer("\"name\":\"Rookie\",\"score\":1234,\"xp\":" + xp))
            {
                // A second device makes a second player with a higher score, who should rank above
                // this one.
                game.ServerUpdatePlayer("\"name\":\"Veteran\",\"score\":5000", "another-device");
                Assert.True(UICamera.Click(Gui("MainMenu/LeaderboardButton")));
                GameHarness.Until(() => !Gui("MainMenu/Leaderboard/Loading").activeSelf, 10f, "the top list");

                // The other player leads; rows with no player stay empty.
                Assert.Equal(new[] { "1", "Veteran", "5000" }, Row("Top/0"));
                Assert.Equal(new[] { "2", "Rookie", "1234" }, Row("Top/1"));
                // Only two players exist, so the third top row stays empty.
                Assert.Null(Row("Top/2"));
                Assert.True(Gui("MainMenu/Leaderboard/Top").activeSelf);
                Assert.Equal(ranked, Gui("MainMenu/Leaderboard/Player").activeSelf);
                Assert.Equal(!ranked, Gui("MainMenu/Leaderboard/RankedUnlocks").activeSelf);
                // The text stays the same in both cases; only the object's visibility depends on
                // the rank.
                Assert.Equal("Ranked play unlocked at player level 5", Label("MainMenu/Leaderboard/RankedUnlocks"));
                if (ranked)
                {
                    // The window around the player: the one above, the player in the middle, no one below.
                    Assert.Equal(new[] { "1", "Veteran", "5000" }, Row("Player/11"));
                    Assert.Equal(new[] { "2", "Rookie", "1234" }, Row("Player/12"));
                    Assert.Null(Row("Player/13"));
                }
            }
        }

        [Fact]
        public void TheTopMenuShowsTheBalancesAndTheBottomMenuSwitchesPanels()
        {
            using (var game = ReturningPlayer("\"gold\":2500,\"silver_keys\":7,\"golden_keys\":2"))
            {
                Assert.Equal("2500", Label("MainMenu/TopMenu/Gold"));
                Assert.Equal("7", Label("MainMenu/TopMenu/SilverKeys"));
                Assert.Equal("2", Label("MainMenu/TopMenu/GoldenKeys"));
                // The Battle tab starts selected, since the lobby opens on the main menu.
                Assert.True(Gui("BottomMenu/BattleTab/Selected").activeInHierarchy);

                Assert.True(UICamera.Click(Gui("BottomMenu/ArmyTab")));
                Assert.Equal(GUIManager.Panel.SquadSelection, GUIManager.CurrentPanel);
                Assert.True(Gui("SquadSelection").activeSelf);
                Assert.False(Gui("MainMenu").activeSelf);
                Assert.True(Gui("BottomMenu/ArmyTab/Selected").activeInHierarchy);
                // The tab that is not selected shows its plain label instead of its selected look.
                Assert.True(Gui("BottomMenu/BattleTab/Label").activeInHierarchy);
                Assert.False(Gui("BottomMenu/BattleTab/Selected").activeSelf);

                // Going back to the Battle tab reverses each change, including the main menu
                // panel.
                Assert.True(UICamera.Click(Gui("BottomMenu/BattleTab")));
                Assert.Equal(GUIManager.Panel.MainMenu, GUIManager.CurrentPanel);
                Assert.False(Gui("SquadSelection").activeSelf);
                Assert.True(Gui("BottomMenu/BattleTab/Selected").activeInHierarchy);
                Assert.True(Gui("BottomMenu/ArmyTab/Label").activeInHierarchy);
            }
        }
    }
}
