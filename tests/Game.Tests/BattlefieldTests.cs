/*
 * Drives whole campaign battles through the game as a player would and checks what the bot, the
 * capture points, the scoring and the HUD do. Each test builds one match with CampaignMatch, whose
 * harness the using block disposes, resetting the engine and stopping the server. Gui and Text
 * reach views by their path under GUIManager. Deploy and Point place squads and look up capture
 * points by marker name. Time passes only through EngineLoop.Run, Step and GameHarness.Until, so
 * every wait is counted in simulated frames.
 */
using System.Linq;
using CharacterModule;
using PlayerUnitsModule;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BattlefieldTests
    {
        // The markers CreatePlayScene makes; the flag's drop point is off the origin, as a zero
        // wanted position means no order.
        static readonly Vector3 ManPower1 = new Vector3(-25, 0, 10), ManPower2 = new Vector3(25, 0, -10), Flag = new Vector3(0, 0, 1);

        // A player who has done the tutorial starts the first campaign battle (bot "Lt. Brandt").
        static GameHarness CampaignMatch()
        {
            // Boot is held back so the server record can be changed before the game first reads
            // the profile.
            var game = new GameHarness(boot: false);
            game.ServerUpdatePlayer("\"tutorial_completed\":true");
            Program.Boot();
            game.UntilProfileLoaded();
            GameHarness.CreatePlayScene();
            // Each Click returns false when the button is inactive or its collider is off, so a
            // missing or blocked menu step fails here rather than as a timeout later.
            Assert.True(UICamera.Click(Gui("MainMenu/CampaignButton")));
            Assert.True(UICamera.Click(Gui("MainMenu/Campaign/Battle")));
            GameHarness.Until(() => MatchManager.instance != null && MatchManager.instance.matchStarted, 60f, "the campaign match");
            return game;
        }

        static GameObject Gui(string path)
        {
            // The path is relative to GUIManager's transform, with slash-separated child names.
            return GUIManager.instance.transform.Find(path).gameObject;
        }

        static string Text(string path)
        {
            return Gui(path).GetComponent<UILabel>().text;
        }

        // As the deploy slot does: the squad starts at the player's side and walks to the drop point.
        static Squad Deploy(Vector3 to)
        {
            // Always deploys the first light infantry unit in the player's roster.
            PlayerUnit rifles = PlayerUnitsManager._playerunits.First(u => u.Type == CharacterManager.CharacterTypes.LIGHT_INFANTRY);
            // The squads present before the spawn are kept so the new one can be told apart from
            // them.
            var before = Squad.allInstances.ToList();
            // The squad appears far on the player's side at the target's depth: Deploy(Flag)
            // spawns at (-50, 0, 1) and walks to (0, 0, 1).
            Squad.playerInstance.SpawnSquadAt(rifles, new Vector3(-50, 0, to.z), to);
            Squad squad = null;
            // The squad counts as ready only once it is alive, its first character points back to
            // it and it is selected, so the last deployed squad is the selected one.
            GameHarness.Until(() => (squad = Squad.allInstances.Except(before).FirstOrDefault()) != null && squad.isAlive && squad.characters[0].squad == squad && squad.IsSelected(), 5f, "the squad");
            return squad;
        }

        static CapturePoint Point(string marker)
        {
            // Single fails the test when no capture point, or more than one, ends with the marker
            // name.
            return CapturePoint.capturePoints.Single(p => p.name.EndsWith(" " + marker));
        }

        [Fact]
        public void TheBotDeploysOnceItsManpowerAllowsAndSendsTheSquadToTheNearestPoint()
        {
            using (CampaignMatch())
            {
                MatchManager match = MatchManager.instance;
                match.Networkteam1manpower = 0; // nothing to spend at first
                // Both sides may gain manpower while the test waits, so the check compares the
                // gap, which only the bot's spending should widen, and by exactly its deploy cost.
                int gap = match.team0manpower - match.team1manpower;
                Squad bot = null;
                GameHarness.Until(() => (bot = Squad.allInstances.FirstOrDefault(s => s.isBot)) != null, 20f, "a bot squad");

                Assert.Equal(1, bot.team);
                Assert.Contains(bot.Type, new[] { CharacterManager.CharacterTypes.LIGHT_INFANTRY, CharacterManager.CharacterTypes.HEAVY_INFANTRY });
                int cost = CharacterManager.GetCharacterStats(bot.Type, bot.Rank, bot.Level).Deploycost;
                Assert.Equal(gap + cost, match.team0manpower - match.team1manpower);
                // ManPower2 at (25, 0, -10) is the point the bot is expected to pick; a wanted
                // position within 7.1 m of it counts as that order.
                GameHarness.Until(() => ToolKit.Distance2D(bot.GetComponent<SquadMovement>().wantedPosition, ManPower2) < 7.1f, 10f, "the bot's order to the nearest point");
            }
        }

        [Fact]
        public void ABotStaysIdleWhileTheMatchIsNotRunning()
        {
            using (CampaignMatch())
            {
                MatchManager.instance.NetworkmatchStarted = false; // as before the start
                var at = new Vector3(40, 0, 20);
                // The bot is placed and ordered to its own spot, (40, 0, 20), which lies about
                // 33.5 m from ManPower2.
                MatchManager.instance.SpawnBotAt(1, CharacterManager.CharacterTypes.LIGHT_INFANTRY, 1, 1, at, at);
                Squad bot = Squad.allInstances.Last();
                EngineLoop.Run(5f);
                // A bot that had acted would have turned its wanted position toward ManPower2.
                Assert.True(ToolKit.Distance2D(bot.GetComponent<SquadMovement>().wantedPosition, ManPower2) > 10f, "no order to the nearest point");
            }
        }

        [Fact]
        public void PointsHeldAloneAreCapturedTheFlagDrainsTheEnemyAndZeroPointsEndsTheMatch()
        {
            using (CampaignMatch())
            {
                MatchManager match = MatchManager.instance;
                // Three squads go to the flag and one goes to the first supply point, so the
                // player holds both of them alone.
                Deploy(Flag);
                Deploy(Flag);
                Deploy(Flag);
                Deploy(ManPower1);
                GameHarness.Until(() => Point("VictoryPoint").GetOwner() == 0 && Point("ManPower1").GetOwner() == 0, 15f, "the captures");

                int manpower = match.team0manpower, enemyPoints = match.team1score;
                EngineLoop.Run(10f);
                // The ranges allow for frame timing; with no point held the HUD shows 10/sec, and
                // holding one supply point shows 15/sec.
                Assert.InRange(match.team0manpower - manpower, 125, 145);
                // Holding the flag takes about 2 enemy points a second, so 18 to 22 over 10 s.
                Assert.InRange(enemyPoints - match.team1score, 18, 22);
                Assert.Equal("15/sec", Text("InGame/Supply/Rate"));
                Color blue = MatchManager.GetTeamColor(0);
                Assert.Equal(blue, Gui("InGame/Map/Victory").GetComponent<UISprite>().color);
                Assert.Equal(blue, Gui("InGame/Map/Supply1").GetComponent<UISprite>().color);
                Assert.NotEqual(blue, Gui("InGame/Map/Supply2").GetComponent<UISprite>().color);

                // A marker hidden and shown again while the owner stays takes the owner's colour again.
                GameObject victory = Gui("InGame/Map/Victory");
                victory.SetActive(false);
                victory.SetActive(true);
                // The marker is given a second and a half to take the owner's colour again after
                // it is shown.
                EngineLoop.Run(1.5f);
                Assert.Equal(blue, victory.GetComponent<UISprite>().color);

                // An enemy tank that holds the first supply point takes it while the riflemen still stand there.
                MatchManager.instance.SpawnBotAt(1, CharacterManager.CharacterTypes.M4_SHERMAN, 1, 1, ManPower1, ManPower1);
                // Removing the tank's BotAI keeps it on the point instead of letting it move off.
                Object.Destroy(Squad.allInstances.Last().GetComponent<BotAI>());
                GameHarness.Until(() => Point("ManPower1").GetOwner() == 1, 10f, "the enemy's capture");

                // With 2 points left the flag's drain ends the match within a few seconds, and the
                // score stops at 0.
                match.Networkteam1score = 2; // the enemy is down to its last points
                GameHarness.Until(() => !match.matchStarted, 5f, "the end of the match");
                Assert.Equal(0, match.team1score);
                Assert.Equal(GUIManager.Panel.VictoryScreen, GUIManager.CurrentPanel);
            }
        }

        [Fact]
        public void TheHudShowsNamesPointsSupplyTimeAndUnitRanges()
        {
            using (CampaignMatch())
            {
                MatchManager match = MatchManager.instance;
                Assert.True(Gui("InGame/PreBattle/BattleStart").activeSelf);
                Assert.Equal(ProfileManager.m_PlayerName, Text("InGame/PreBattle/BattleStart/Player"));
                Assert.Equal("Lt. Brandt", Text("InGame/PreBattle/BattleStart/Opponent"));
                EngineLoop.Run(0.5f);
                Assert.Equal("100", Text("InGame/Points0/Value"));
                Assert.Equal("80", Text("InGame/Points1/Value"));
                Assert.Equal("Lt. Brandt", Text("InGame/Points1/Name"));
                Assert.Equal(match.team0manpower.ToString(), Text("InGame/Supply/Value"));
                Assert.Equal("10/sec", Text("InGame/Supply/Rate"));
                // The expected text holds only while between 60 and 119 seconds remain: with 95 s
                // left it reads "1:35".
                Assert.Equal("1:" + (match.totalTimeLeft - 60).ToString("00"), Text("InGame/Timer/Label"));

                // Dragging a unit card shows its range around the dragged copy until it is let go.
                GameObject card = Gui("InGame/Deploy/Grid/Slot0");
                // The card gets the press and drag-start messages directly, with no OnDrag, so the
                // copy is moved by hand below.
                UICamera.Notify(card, "OnPress", true);
                UICamera.Notify(card, "OnDragStart", null);
                // Only the indicator made for the drag has a target widget, and Single fails if
                // there is not exactly one.
                RangeIndicator circle = GUIManager.instance.GetComponentsInChildren<RangeIndicator>().Single(r => r.targetWidget != null);
                GameObject copy = circle.targetWidget.gameObject;
                Assert.NotSame(card, copy);
                // 20 times 22.5 gives a width of 450.
                Assert.Equal(20 * 22.5f, circle.GetComponent<UISprite>().width);
                Assert.Equal(0.6f, circle.GetComponent<UISprite>().alpha);
                copy.transform.localPosition += new Vector3(100, 200, 0);
                // One frame lets the circle follow the copy's new place.
                EngineLoop.Step();
                Assert.Equal(copy.transform.position, circle.transform.position);
                UICamera.Notify(copy, "OnDragEnd", null);
                EngineLoop.Run(0.1f);
                // Unity's equality makes destroyed objects compare equal to null, so this shows
                // both were destroyed.
                Assert.True(copy == null && circle == null);

                // The selected squad's unit shows its range around it on the screen; the others' are hidden.
                Squad first = Deploy(new Vector3(-30, 0, 0));
                Squad second = Deploy(new Vector3(-10, 0, 10));
                EngineLoop.Run(0.5f);
                // Second is the selected squad, since it was deployed last.
                Character unit = second.characters[0];
                Assert.Equal(0.6f, unit.rangeIndicator.GetComponent<UISprite>().alpha);
                Assert.Equal(0f, first.characters[0].rangeIndicator.GetComponent<UISprite>().alpha);
                Vector3 onScreen = Camera.main.WorldToScreenPoint(unit.transform.position);
                Vector3 range = UICamera.currentCamera.WorldToScreenPoint(unit.rangeIndicator.transform.position);
                // The circle is placed by the UI camera, so its screen point must match the unit's
                // screen point from the main camera within a pixel.
                Assert.InRange(range.x - onScreen.x, -1f, 1f);
                Assert.InRange(range.y - onScreen.y, -1f, 1f);

                // Each unit has a dot on the map, which follows it as it walks (the map spans 25 m
                // each way from the centre over 115 units).
                MinimapDot dot = Gui("InGame/Map").GetComponentsInChildren<MinimapDot>().Single(d => d.target == unit);
                GameHarness.Until(() => unit.transform.position.x > -20f, 10f, "the unit on the map");
                // One more frame lets the dot catch up with the position just reached.
                EngineLoop.Step();
                // The scale is 115 / 25, or 4.6 map units a metre; the unit walks toward z = 10,
                // so the dot's y is 46, checked to one decimal place.
                Assert.Equal(unit.transform.position.x / 25f * 115f, dot.transform.localPosition.x, 1);
                Assert.Equal(10f / 25f * 115f, dot.transform.localPosition.y, 1);

                // A camera set on the squad starts at its distance behind it, with no swing.
                SquadCamera follow = second.gameObject.AddComponent<SquadCamera>();
                EngineLoop.Step();
                Vector3 pivot = second.transform.position + Vector3.up * follow.targetOffsetY;
                Transform view = Camera.main.transform;
                // The camera should sit distance units back along its forward from a pivot
                // targetOffsetY above the squad, within 0.2.
                Assert.InRange(Vector3.Distance(pivot - view.forward * follow.distance, view.position), 0f, 0.2f);

                // Points shown again mid-match follow the player's side (a joining player's squad is on team 1).
                Squad.playerInstance.Networkteam = 1;
                Gui("InGame/Points0").SetActive(false);
                Gui("InGame/Points0").SetActive(true);
                // 80 is team 1's score, so re-enabling the panel made it read the player's new
                // team.
                Assert.Equal("80", Text("InGame/Points0/Value"));
            }
        }
    }
}
