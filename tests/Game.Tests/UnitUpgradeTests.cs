/*
 * Tests the lobby's unit info, upgrade and rank-up panels against the harness's server. The
 * server's player and units are prepared through its HTTP API before boot. The tests then click
 * from the army tab through the info and upgrade panels, and compare the labels with both the
 * client's profile and the units the server stored. Lobby boots a player who has done the tutorial
 * and waits for the units. OpenInfo must come before OpenUpgradeAndPick, since the upgrade button
 * lives on the info panel. FuseU4ToItsTopLevel uses the server's chest and level-up routes so that
 * unit u4 is at its top level before the game loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using PlayerUnitsModule;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class UnitUpgradeTests
    {
        // A player who has done the tutorial, in the lobby with the profile loaded; the server's
        // state is set first through its HTTP API.
        static GameHarness Lobby(Action<GameHarness> prepare = null)
        {
            var game = new GameHarness(boot: false);
            game.ServerUpdatePlayer("\"tutorial_completed\":true");
            // prepare runs after the tutorial flag is set and before boot, so the profile the game
            // loads already carries its changes.
            if (prepare != null)
                prepare(game);
            Program.Boot();
            game.UntilProfileLoaded();
            // Units load apart from the profile, so they need their own wait.
            GameHarness.Until(() => PlayerUnitsManager.playerUnitsLoaded, 10f, "the units");
            return game;
        }

        static JsonNode Post(GameHarness game, string route, string body)
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, game.Server.Url + route);
                request.Headers.Add("x-dev", SystemInfo.deviceUniqueIdentifier);
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                // Send blocks and .Result waits for the body, so the reply is parsed before the
                // client is disposed. A body that is not JSON makes JsonNode.Parse throw.
                return JsonNode.Parse(client.Send(request).Content.ReadAsStringAsync().Result);
            }
        }

        static GameObject Find(string path)
        {
            return GUIManager.instance.transform.Find(path).gameObject;
        }

        static string Text(string path)
        {
            return Find(path).GetComponent<UILabel>().text;
        }

        static int Stars(string path)
        {
            // It counts the gold star sprites among the children; a rank 1 unit shows one.
            return Find(path).GetComponentsInChildren<UISprite>().Count(s => s.spriteName == "Star_Gold");
        }

        // From the lobby's army tab, the info button of the card of a unit out of the deck.
        static void OpenInfo(string unitId)
        {
            Assert.True(UICamera.Click(Find("BottomMenu/ArmyTab")));
            // The army tab builds its cards after the click, so the card is waited for; when ids
            // repeat, First picks the earliest card.
            GameHarness.Until(() => UnitDragItem.allInstances.Any(c => c.unitID == unitId), 5f, "the card");
            UnitDragItem card = UnitDragItem.allInstances.First(c => c.unitID == unitId);
            Assert.True(UICamera.Click(card.transform.Find("Info").gameObject));
            Assert.Equal(GUIManager.Panel.UnitInfo, GUIManager.CurrentPanel);
        }

        [Fact]
        public void TheInfoButtonOfACardShowsTheUnitsStats()
        {
            using (var game = Lobby())
            {
                OpenInfo("u6");

                // These are the level 1 stats of u6, which starts with 0 of the 100 XP for level
                // 2.
                Assert.Equal("BAZOOKA TEAM", Text("UnitInfo/Name"));
                Assert.Equal("Level 1", Text("UnitInfo/Level"));
                Assert.Equal(1, Stars("UnitInfo/Stars"));
                Assert.Equal("100", Text("UnitInfo/Health"));
                Assert.Equal("4.5", Text("UnitInfo/Speed"));
                Assert.Equal("25", Text("UnitInfo/Range"));
                Assert.Equal("60", Text("UnitInfo/Damage"));
                Assert.Equal("0 / 100 XP", Text("UnitInfo/XP"));
                Assert.Equal("UPGRADE", Text("UnitInfo/Upgrade/Label"));

                // Shown again after Back cleared it and before any Init, as the upgrade panel's
                // Back does when it has no unit.
                Assert.True(UICamera.Click(Find("UnitInfo/Back")));
                // Exceptions collects exceptions the engine logs, so the panel must show with none
                // even though it has no unit.
                Assert.Empty(Exceptions(() => GUIManager.instance.ChangeTo(GUIManager.Panel.UnitInfo)));
            }
        }

        // The exceptions the game logs (as the engine does) while the action runs.
        static List<string> Exceptions(Action action)
        {
            var logged = new List<string>();
            // Only LogType.Exception entries are kept; errors and warnings are ignored.
            Application.LogCallback log = (text, stack, type) => { if (type == LogType.Exception) logged.Add(text); };
            Application.logMessageReceived += log;
            // The handler is removed in finally, so an action that throws does not leave it
            // attached to later tests.
            try { action(); } finally { Application.logMessageReceived -= log; }
            return logged;
        }

        // Picks the spare units on the upgrade panel opened from a unit's info.
        static void OpenUpgradeAndPick(params string[] unitIds)
        {
            Assert.True(UICamera.Click(Find("UnitInfo/Upgrade")));
            Assert.Equal(GUIManager.Panel.UnitUpgrade, GUIManager.CurrentPanel);
            // Each pick queries the children again, so items rebuilt between clicks are still
            // found.
            GameHarness.Until(() => Find("UnitUpgrade").GetComponentsInChildren<UnitSelectItem>().Length > 0, 5f, "the spare units");
            foreach (string id in unitIds)
                Assert.True(UICamera.Click(Find("UnitUpgrade").GetComponentsInChildren<UnitSelectItem>().First(i => i.unitID == id).gameObject));
        }

        static JsonNode ServerUnit(GameHarness game, string unitId)
        {
            // Gives null once the unit no longer exists on the server, as happens to a unit fused
            // away.
            return game.ServerGet("/player_unit/" + ProfileManager.m_PlayerId).AsArray().FirstOrDefault(u => (string)u["_id"] == unitId);
        }

        [Fact]
        public void FusingSpareUnitsPreviewsPaysAndAnimatesTheLevelUp()
        {
            using (var game = Lobby())
            {
                OpenInfo("u1");
                OpenUpgradeAndPick("u4", "u5", "u6");

                Assert.Equal(new[] { "u4", "u5", "u6" }, Find("UnitUpgrade").GetComponentsInChildren<UnitSelectItem>().Select(i => i.unitID).OrderBy(id => id));
                Assert.Equal("Level 2", Text("UnitUpgrade/Unit/Level"));
                // The preview puts the fused XP on u1. The server's total of 120 pays the 100
                // needed for level 1, leaving 20 of level 2's 150.
                Assert.Equal("20 / 150 XP", Text("UnitUpgrade/Unit/XP"));
                Assert.Equal("150", Text("UnitUpgrade/Cost"));
                Assert.Equal("UPGRADE", Text("UnitUpgrade/Upgrade/Label"));

                Assert.True(UICamera.Click(Find("UnitUpgrade/Upgrade")));
                Assert.Equal(GUIManager.Panel.UnitInfoUpgrade, GUIManager.CurrentPanel);
                // Continue stays hidden until the XP animation reaches its final value.
                Assert.False(Find("UnitInfoUpgrade/Continue").activeSelf);
                GameHarness.Until(() => Text("UnitInfoUpgrade/XP") == "20 / 150 XP", 10f, "the end of the upgrade animation");
                Assert.True(Find("UnitInfoUpgrade/Continue").activeSelf);
                Assert.Equal("Level 2", Text("UnitInfoUpgrade/Level"));
                Assert.Equal("103", Text("UnitInfoUpgrade/Health"));
                // 850 is what remains after paying the preview's cost of 150.
                Assert.Equal(850, ProfileManager.m_PlayerGold);

                Assert.Equal(850, (int)game.ServerGet("/player")["gold"]);
                Assert.Equal(2, (int)ServerUnit(game, "u1")["level"]);
                Assert.Equal(120, (int)ServerUnit(game, "u1")["experience"]);
                Assert.Null(ServerUnit(game, "u4"));

                Assert.True(UICamera.Click(Find("UnitInfoUpgrade/Continue")));
                Assert.Equal("Level 2", Text("UnitInfo/Level"));
                // 20/150 is about 0.1333, compared to 4 decimal places.
                Assert.Equal(20f / 150f, Find("UnitInfo/XPBar").GetComponent<UISprite>().fillAmount, 4);
            }
        }

        static string[] SpareUnits()
        {
            return Find("UnitUpgrade").GetComponentsInChildren<UnitSelectItem>().Select(i => i.unitID).OrderBy(id => id).ToArray();
        }

        [Fact]
        public void TheSpareUnitsListIsBuiltOnEachOpeningAndLeavesTheDeckOut()
        {
            using (var game = Lobby())
            {
                // Back before the list's first frame, then Upgrade again: the list is built.
                OpenInfo("u1");
                Assert.True(UICamera.Click(Find("UnitInfo/Upgrade")));
                Assert.True(UICamera.Click(Find("UnitUpgrade/Back")));
                OpenUpgradeAndPick();

                // Another unit upgraded while the panel is open (u5 fused into u4): u2 and u3 stay out.
                PlayerUnitsManager.UpgradeUnit("u4", new List<string> { "u5" });
                GameHarness.Until(() => !Find("UnitUpgradeLoadingDialog").activeSelf, 10f, "the upgrade reply");
                EngineLoop.Run(0.5f);
                // u1 to u3 are left out, and u5 is gone after being fused, which leaves u4 and u6.
                Assert.Equal(new[] { "u4", "u6" }, SpareUnits());

                // The same exclusion list given twice is kept whole and still applies.
                var exclude = new List<string> { "u1", "u2", "u3", "u6" };
                // InitScroll is private, so it is called by reflection on the panel, twice with
                // the same list.
                MethodInfo initScroll = typeof(UnitScroller).GetMethod("InitScroll", BindingFlags.NonPublic | BindingFlags.Instance);
                for (int i = 0; i < 2; i++)
                {
                    initScroll.Invoke(Find("UnitUpgrade").GetComponent<UnitUpgradePanel>(), new object[] { exclude });
                    EngineLoop.Run(0.5f);
                }
                // The list keeps its 4 entries, so InitScroll must neither add to nor remove from
                // the list it is given.
                Assert.Equal(4, exclude.Count);
                Assert.Equal(new[] { "u4" }, SpareUnits());
            }
        }

        // Through the server's own rules: silver chests bought with keys, each new unit fused into
        // u4 until it has the XP of rank 1's level 10 (3250); then 1500 gold to pay the rank-up.
        static void FuseU4ToItsTopLevel(GameHarness game)
        {
            // Enough gold and silver keys are set that the loop never runs out.
            game.ServerUpdatePlayer("\"gold\":100000,\"silver_keys\":500");
            string pid = (string)game.ServerGet("/player")["playerId"];
            JsonNode u4;
            do
            {
                // The unit last in all_units is taken as the one the chest just gave.
                JsonArray units = game.ServerGet("/chest/open/" + pid + "/silver")["all_units"].AsArray();
                string fresh = (string)units[units.Count - 1]["_id"];
                // Each fresh unit is destroyed into u4 through the level-up route, and the loop
                // stops once u4's experience reaches 3250.
                u4 = Post(game, "/player_unit/levelup/" + pid, "{\"enhance\":\"u4\",\"destroy\":[\"" + fresh + "\"]}")["units"].AsArray().First(u => (string)u["_id"] == "u4");
            } while ((int)u4["experience"] < 3250);
            // 1500 gold minus the rank cost of 1 000 leaves the 500 that the rank-up test expects.
            game.ServerUpdatePlayer("\"gold\":1500");
        }

        [Fact]
        public void AUnitAtItsTopLevelRanksUpForTheRankCost()
        {
            using (var game = Lobby(FuseU4ToItsTopLevel))
            {
                OpenInfo("u4");
                Assert.Equal("Level 10", Text("UnitInfo/Level"));
                Assert.Equal("MAX LEVEL", Text("UnitInfo/XP"));
                Assert.Equal("RANK UP", Text("UnitInfo/Upgrade/Label"));

                OpenUpgradeAndPick();
                Assert.Equal("RANK UP", Text("UnitUpgrade/Upgrade/Label"));
                Assert.False(Find("UnitUpgrade/Unit").activeSelf);
                // Any whitespace is accepted as the thousands separator in "1 000".
                Assert.Matches(@"^1\s000$", Text("UnitUpgrade/Cost"));
                Assert.True(Find("UnitUpgrade/Stats").activeSelf);
                Assert.Equal("127", Text("UnitUpgrade/Stats/Health"));
                // The preview shows health falling by 2, from 127 to the 125 that the unit shows
                // after ranking up.
                Assert.Equal("-2", Text("UnitUpgrade/Stats/Upgrade/Health"));

                Assert.True(UICamera.Click(Find("UnitUpgrade/Upgrade")));
                GameHarness.Until(() => Find("UnitInfoUpgrade/Continue").activeSelf && Text("UnitInfoUpgrade/LevelUp") == "RANK UP!", 10f, "the rank-up animation");
                Assert.Equal(500, ProfileManager.m_PlayerGold);

                Assert.Equal(500, (int)game.ServerGet("/player")["gold"]);
                Assert.Equal(2, (int)ServerUnit(game, "u4")["rank"]);
                // Ranking up raises the rank to 2 and starts the unit again at level 1, with 0 of
                // 200 XP.
                Assert.Equal(1, (int)ServerUnit(game, "u4")["level"]);

                GameHarness.Until(() => Text("UnitInfoUpgrade/Health") == "125", 10f, "the end of the animation");
                Assert.True(UICamera.Click(Find("UnitInfoUpgrade/Continue")));
                Assert.Equal(2, Stars("UnitInfo/Stars"));
                Assert.Equal("0 / 200 XP", Text("UnitInfo/XP"));
                Assert.Equal("UPGRADE", Text("UnitInfo/Upgrade/Label"));
            }
        }

        [Fact]
        public void ARankUpTheServerRefusesLeavesTheUnitAsItWas()
        {
            using (var game = Lobby(FuseU4ToItsTopLevel))
            {
                // The gold was spent elsewhere after the profile loaded: the game still shows 1500.
                game.ServerUpdatePlayer("\"gold\":900");
                OpenInfo("u4");
                OpenUpgradeAndPick();
                Assert.True(UICamera.Click(Find("UnitUpgrade/Upgrade")));

                // The server refuses because 900 is below the 1 000 cost. The client still ends
                // the animation, showing the unit unchanged at Level 10 with MAX LEVEL and one
                // star.
                GameHarness.Until(() => Text("UnitInfoUpgrade/XP") == "MAX LEVEL", 10f, "the end of the animation");
                Assert.True(Find("UnitInfoUpgrade/Continue").activeSelf);
                Assert.False(Find("UnitInfoUpgrade/LevelUp").activeSelf);
                Assert.Equal("Level 10", Text("UnitInfoUpgrade/Level"));
                Assert.Equal(1, Stars("UnitInfoUpgrade/Stars"));
                Assert.Equal(900, (int)game.ServerGet("/player")["gold"]);
                Assert.Equal(1, (int)ServerUnit(game, "u4")["rank"]);
            }
        }

        [Fact]
        public void RefusalsNoPanelListensToStillCloseTheLoadingDialog()
        {
            using (var game = Lobby())
            {
                // No panel is listening for unit updates, so the refusals must be handled with no
                // listener present.
                Assert.Null(PlayerUnitsManager.onUnitUpdated);
                // u1 is not at its top level, and u2 is in the battle deck: the server refuses both.
                PlayerUnitsManager.RankUpUnit("u1");
                GameHarness.Until(() => !Find("UnitUpgradeLoadingDialog").activeSelf, 10f, "the rank-up reply");
                PlayerUnitsManager.UpgradeUnit("u1", new List<string> { "u2" });
                GameHarness.Until(() => !Find("UnitUpgradeLoadingDialog").activeSelf, 10f, "the upgrade reply");
                // After the refusals, no upgrade is left marked as in progress.
                Assert.Equal(string.Empty, PlayerUnitsManager.currentUpgrade);
            }
        }
    }
}
