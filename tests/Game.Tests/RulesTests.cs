/*
 * Unit tests for the rule and helper code. They cover parsing of server configs (game settings,
 * rank thresholds, campaign battles), ToolKit and extension helpers for strings, time, numbers and
 * vectors, NGUI sprite sizing, and a set of debug overlays and demo components. Tests that need
 * Unity objects wrap themselves in GameHarness(boot: false), so the engine runs without
 * Program.Boot. Frames are driven by EngineLoop, and keys are set through Input.SetKey. The sprite
 * tests share NewSprite, which builds a one-sprite atlas.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    public class RulesTests
    {
        // ---- Configs as the server sends them ----

        [Fact]
        public void GameConfigSplitsNumbersFromStringsKeepsTheFirstValueOfAKeyAndFindsRankCosts()
        {
            // The data holds duplicate keys, an empty key and an entry without a value. The first
            // RANKED_UNLOCKS_AT_LEVEL (5) and the first TUTORIAL_BOT_NAME must win, and the odd
            // entries must not disturb the other lookups.
            var config = new GameConfig(new JSONObject(@"[
                {""key"":""RANK_COST"",""value"":[{""to"":2,""cost"":1000},{""to"":3,""cost"":2500}]},
                {""key"":""FREE_CHEST_STACK"",""value"":{""duration"":4,""ts"":""hours"",""chest"":2}},
                {""key"":""RANKED_UNLOCKS_AT_LEVEL"",""value"":5},
                {""key"":""RANKED_UNLOCKS_AT_LEVEL"",""value"":9},
                {""key"":""TUTORIAL_BOT_NAME"",""value"":""Sgt. Kessler""},
                {""key"":""TUTORIAL_BOT_NAME"",""value"":""Someone else""},
                {""key"":"""",""value"":1},
                {""key"":""NO_VALUE""}]"));

            Assert.Equal(5f, config.GetConfigValue("RANKED_UNLOCKS_AT_LEVEL", 0f));
            Assert.Equal("Sgt. Kessler", config.GetConfigValue("TUTORIAL_BOT_NAME", "none"));
            // A number asked for as a string, or a string asked for as a number, gives back the
            // default: the two kinds of value are kept apart.
            Assert.Equal("none", config.GetConfigValue("RANKED_UNLOCKS_AT_LEVEL", "none"));
            Assert.Equal(-1f, config.GetConfigValue("TUTORIAL_BOT_NAME", -1f));
            Assert.Equal(-1f, config.GetConfigValue("NO_VALUE", -1f));
            // RANK_COST is matched on its to field, so rank 3 costs 2500. Rank 4 has no entry and
            // costs 0, as does any rank in an empty config.
            Assert.Equal(2500, config.GetRankCost(3));
            Assert.Equal(0, config.GetRankCost(4));
            Assert.Equal(2, config.GetFreeChestData().GetInt("chest"));
            Assert.Equal(0, new GameConfig().GetRankCost(2));
        }

        [Theory]
        [InlineData(-5, 1)]
        [InlineData(99, 1)]
        [InlineData(100, 2)]
        [InlineData(249, 2)]
        [InlineData(100000, 3)]
        public void RankConfigGivesTheHighestRankTheXPReaches(int xp, int rank)
        {
            // The ranks are listed out of order, and the result is the highest rank whose
            // require_xp the XP reaches. For example, 249 reaches 100 but not 250, giving rank 2.
            // -5 reaches nothing and still gets rank 1.
            var ranks = new RankConfig(new JSONObject(
                @"[{""rank"":1,""require_xp"":0},{""rank"":3,""require_xp"":250},{""rank"":2,""require_xp"":100}]"));

            Assert.Equal(rank, ranks.GetRankForXP(xp));
        }

        [Fact]
        public void RankConfigGivesTheXPOfARankAndAnUnreachableAmountWithoutOne()
        {
            var ranks = new RankConfig(new JSONObject(@"[{""rank"":1,""require_xp"":0},{""rank"":2,""require_xp"":100}]"));

            // A rank missing from the list, or any rank in an empty config, gives the sentinel
            // 99999999. An empty config ranks every XP as 1.
            Assert.Equal(100, ranks.GetXPForRank(2));
            Assert.Equal(99999999, ranks.GetXPForRank(3));
            Assert.Equal(99999999, new RankConfig().GetXPForRank(1));
            Assert.Equal(1, new RankConfig().GetRankForXP(5000));
        }

        [Fact]
        public void CampaignConfigReadsBattlesWithDefaultsAndGivesTheNextBattleInOrder()
        {
            // The battles arrive out of order, and Beachhead has only an index and a name. Its
            // other fields must take the defaults: 120 duration, 35 win XP, 5 loss XP, 100 points
            // per side, no bonus map, no keys or gold, and an empty scene.
            var campaign = new CampaignConfig(new JSONObject(@"[
                {""battle_index"":3,""battle_name"":""Bluffs"",""scene"":""NORMANDY"",""battle_duration"":150,""enemy_bot"":""Campaign_Easy"",
                 ""win_xp"":40,""loss_xp"":8,""player_points"":90,""enemy_points"":80,""bonus_map"":true,""winG_key"":1,""winS_key"":2,""winGold"":150},
                {""battle_index"":1,""battle_name"":""Beachhead""}]"));

            // GetNextBattle(n) gives the battle after index n in index order. 0 gives index 1, 1
            // gives index 3 because there is no 2, and 3, the last, gives null.
            CampaignBattleData first = campaign.GetNextBattle(0);
            Assert.Equal("Beachhead", first.BattleName);
            Assert.Equal(new object[] { 120, 35, 5, 100, 100, false, 0, 0, 0, "" },
                new object[] { first.BattleDuration, first.WinXP, first.LossXP, first.PlayerPoints, first.EnemyPoints,
                    first.BonusMap, first.WinGoldenKeys, first.WinSilverKeys, first.WinGold, first.Scene });

            CampaignBattleData next = campaign.GetNextBattle(1);
            Assert.Equal(new object[] { 3, "Bluffs", "NORMANDY", 150, "Campaign_Easy", 40, 8, 90, 80, true, 1, 2, 150 },
                new object[] { next.BattleIndex, next.BattleName, next.Scene, next.BattleDuration, next.EnemyBot, next.WinXP, next.LossXP,
                    next.PlayerPoints, next.EnemyPoints, next.BonusMap, next.WinGoldenKeys, next.WinSilverKeys, next.WinGold });
            Assert.Null(campaign.GetNextBattle(3));
            // An index with no battle still yields an object, but its duration is 0, not the 120
            // default.
            Assert.Equal(0, campaign.GetConfigData(2).BattleDuration);
        }

        // ---- Helpers ----

        [Fact]
        public void NaturalComparerOrdersNumbersByValueAndIgnoresSpaces()
        {
            // Digits compare by value, so unit2 comes before unit10, where an ordinal sort would
            // put unit10 first. The space in "unit 3" is ignored, which places it between unit2
            // and unit10 and makes it equal to unit3.
            var names = new List<string> { "unit10", "unit2", "unit 3", "unit1", "squad5" };
            using (var comparer = new NaturalComparer())
            {
                names.Sort(comparer);

                Assert.Equal(new[] { "squad5", "unit1", "unit2", "unit 3", "unit10" }, names);
                Assert.Equal(0, comparer.Compare("unit 3", "unit3"));
            }
        }

        [Fact]
        public void VectorExtensionsCompareExactlyWithNoTolerance()
        {
            // b is about one millionth above a. Every overload tested here must still tell the two
            // apart.
            const float a = 1f, b = 1.000001f;

            Assert.True(new Vector3(1, 2, a).Compare(new Vector3(1, 2, a)));
            Assert.False(new Vector3(1, 2, a).Compare(new Vector3(1, 2, b)));
            Assert.False(new Vector2(a, 2).Compare(new Vector2(b, 2)));
            Assert.False(new Vector4(1, 2, 3, a).Compare(new Vector4(1, 2, 3, b)));
            Assert.False(new Color(0, 0, a, 1).Compare(new Color(0, 0, b, 1)));
            Assert.False(new Quaternion(0, 0, 0, a).Compare(new Quaternion(0, 0, 0, b)));
            Assert.False(new Rect(a, 0, 1, 1).Compare(new Rect(b, 0, 1, 1)));
            Matrix4x4 m = Matrix4x4.identity, n = Matrix4x4.identity;
            Assert.True(m.Compare(ref n));
            n.m33 = b;
            Assert.False(VectorExtensions.Compare(ref m, ref n));
        }

        [Fact]
        public void StringBuilderTrimCutsSpaceOnBothSidesAndEmptiesAllSpace()
        {
            // Spaces and tabs go from both ends while the inner space stays. A builder holding
            // only whitespace ends empty.
            Assert.Equal("a b", new StringBuilder("  a b \t").Trim().ToString());
            Assert.Equal("", new StringBuilder(" \t ").Trim().ToString());
        }

        [Theory]
        [InlineData(64, 32, 0, 0, 80, 40)]
        [InlineData(15, 30, 0, 0, 30, 60)]
        [InlineData(64, 32, 50, 50, 50, 25)]
        [InlineData(20, 80, 50, 40, 10, 40)]
        public void SetSpriteKeepProportinsFitsTheWiderSideAndKeepsTheSpritesShape(int spriteW, int spriteH, int maxW, int maxH, int width, int height)
        {
            using (new GameHarness(boot: false))
            {
                UISprite sprite = NewSprite(new UISpriteData { name = "insignia", width = spriteW, height = spriteH });
                // The widget starts at 80 by 60. Without limits, the sprite's longer side takes
                // the widget's size on that side and the other side follows the sprite's ratio:
                // 64x32 becomes 80x40, and 15x30 becomes 30x60. Limits replace the widget size:
                // 64x32 in 50x50 gives 50x25, and 20x80 in 50x40 gives 10x40.
                sprite.width = 80;
                sprite.height = 60;

                if (maxW > 0)
                    sprite.SetSpriteKeepProportins("insignia", maxW, maxH);
                else
                    sprite.SetSpriteKeepProportins("insignia");

                Assert.Equal("insignia", sprite.spriteName);
                Assert.Equal((width, height), (sprite.width, sprite.height));
            }
        }

        // A sprite whose drawn area differs from its widget box, as with an atlas sprite's padding.
        class PaddedSprite : UISprite
        {
            /// <summary>
            /// Set by the test as the area drawingDimensions reports, in place of the one UISprite
            /// would work out.
            /// </summary>
            public Vector4 drawn;
            public override Vector4 drawingDimensions { get { return drawn; } }
        }

        [Theory]
        [InlineData(ToolKit.ProportionScale.Horizontal, 100, 100, 200, 100)]
        [InlineData(ToolKit.ProportionScale.Vertical, 100, 100, 100, 50)]
        [InlineData(ToolKit.ProportionScale.Automatic, 100, 100, 100, 50)]
        [InlineData(ToolKit.ProportionScale.Automatic, 300, 100, 200, 100)]
        public void MakeProportionalGivesTheWidgetTheDrawnAreasShape(ToolKit.ProportionScale scaling, int w, int h, int width, int height)
        {
            using (new GameHarness(boot: false))
            {
                var sprite = (PaddedSprite)NewSprite(new UISpriteData { name = "flag", width = 40, height = 20 }, typeof(PaddedSprite));
                sprite.spriteName = "flag";
                sprite.width = w;
                sprite.height = h;
                // The drawn area is 40 by 20, a 2:1 shape. Horizontal keeps the height and doubles
                // it for the width (100 to 200). Vertical keeps the width and halves it for the
                // height. Automatic shrinks whichever side is too long: 100x100 becomes 100x50,
                // and 300x100 becomes 200x100.
                sprite.drawn = new Vector4(-20, -10, 20, 10);

                ToolKit.MakeProportional(sprite, scaling);

                Assert.Equal((width, height), (sprite.width, sprite.height));
            }
        }

        /// <summary>
        /// Creates a 64x64 atlas holding only the given sprite data, then a sprite component of the
        /// given type (UISprite when null) that uses it. Callers choose the sprite by name
        /// afterwards.
        /// </summary>
        static UISprite NewSprite(UISpriteData data, Type type = null)
        {
            var atlas = new GameObject("Atlas").AddComponent<UIAtlas>();
            atlas.texture = new Texture2D(64, 64);
            atlas.spriteList.Add(data);
            var sprite = (UISprite)new GameObject("Sprite").AddComponent(type ?? typeof(UISprite));
            sprite.atlas = atlas;
            return sprite;
        }

        [Theory]
        [InlineData("full", 1, 2, 3, 4, "1d2h")]
        [InlineData("full", 0, 2, 0, 30, "2h")]
        [InlineData("full", 0, 2, 5, 0, "2h5m")]
        [InlineData("full", 0, 0, 9, 7, "9m7s")]
        [InlineData("full", 0, 0, 10, 7, "10m")]
        [InlineData("full", 0, 0, 0, 0, "0s")]
        [InlineData("short", 1, 5, 0, 0, "1d")]
        [InlineData("shortDaysAsHours", 1, 5, 0, 0, "29h")]
        [InlineData("short", 0, 0, 4, 59, "4m")]
        [InlineData("longNames", 0, 3, 20, 0, "3hours")]
        [InlineData("hoursMinutes", 2, 3, 0, 0, "51h")]
        [InlineData("hoursMinutes", 0, 1, 5, 0, "2h")]
        [InlineData("hoursMinutes", 0, 0, 0, 30, "1m")]
        [InlineData("hoursMinutes", 0, 0, 0, 0, "")]
        [InlineData("left", 1, 2, 3, 4, "1d2h3m4s")]
        [InlineData("left", 0, 1, 0, 4, "1h0m4s")]
        [InlineData("left", 0, 0, 0, 4, "4s")]
        public void TimeLeftStrings(string format, int days, int hours, int minutes, int seconds, string expected)
        {
            var time = new TimeSpan(days, hours, minutes, seconds);
            var sb = new StringBuilder();
            // TimeLeftToString appends to a builder passed by ref, so for "left" it is filled
            // first and read at the end. It writes every unit from the largest nonzero one down,
            // keeping inner zeros: 1h0m4s.
            if (format == "left")
                ToolKit.TimeLeftToString(time, ref sb);
            // The full format shows the largest unit and the next one down, dropping a zero, so
            // 2h0m30s gives 2h. It keeps seconds at 9m7s but not at 10m7s, and zero gives 0s. The
            // short format shows the largest unit only, or counts days as hours (1d5h gives 29h).
            // hoursMinutes also counts days as hours (2d3h gives 51h) and rounds up: 1h5m gives
            // 2h, 30s gives 1m, and zero gives an empty string.
            string text = format == "full" ? ToolKit.GetTimeAsString(time)
                : format == "short" ? ToolKit.GetTimeAsShortString(time)
                : format == "shortDaysAsHours" ? ToolKit.GetTimeAsShortString(time, true)
                : format == "longNames" ? ToolKit.GetTimeAsShortStringLongNames(time)
                : format == "hoursMinutes" ? ToolKit.GetTimeAsStringHoursMinutesOnly(time)
                : sb.ToString();

            Assert.Equal(expected, text);
        }

        [Theory]
        [InlineData(1234567, false, true, "LEVEL 1,234,567")]
        [InlineData(-1234, false, true, "LEVEL -1,234")]
        [InlineData(25, true, false, "LEVEL +25")]
        [InlineData(-7, true, false, "LEVEL -7")]
        [InlineData(0, false, false, "LEVEL 0")]
        [InlineData(int.MinValue, false, false, "LEVEL -2147483648")]
        public void AppendNumberWritesSignsAndThousandSeparatorsAfterTheText(int number, bool plus, bool separators, string expected)
        {
            // The number goes after the existing text, with a comma every three digits when asked.
            // The plus flag adds + only to positive numbers. int.MinValue, which has no positive
            // counterpart, must still print in full.
            Assert.Equal(expected, new StringBuilder("LEVEL ").AppendNumber(number, plus, separators).ToString());
        }

        [Fact]
        public void GroundPlaneHelpersIgnoreHeight()
        {
            // Height is dropped: from (0,7,0) to (3,-2,4) the x and z gaps are 3 and 4, so the
            // distance is 5 and its square is 25.
            Assert.Equal(5f, ToolKit.Distance2D(new Vector3(0, 7, 0), new Vector3(3, -2, 4)), 5);
            Assert.Equal(25f, ToolKit.SqrDistance2D(new Vector3(0, 7, 0), new Vector3(3, -2, 4)), 5);

            // The x/z part (3,4), of length 5, is scaled to length 10, giving (6,8), and y becomes
            // 0. A vector with no x/z part becomes zero.
            Vector3 flat = new Vector3(3, 9, 4).SetLengthXZ(10f);
            Assert.Equal((6f, 0f, 8f), ((float)Math.Round(flat.x, 4), flat.y, (float)Math.Round(flat.z, 4)));
            Assert.Equal(Vector3.zero, new Vector3(0, 5, 0).SetLengthXZ(10f));

            // Here x and y are normalised and z becomes 0. (6,8) has length 10, which comes back
            // through the out parameter, giving (0.6, 0.8).
            Vector3 dir = new Vector3(6, 8, 5).NormalizeXY(out float length);
            Assert.Equal(10f, length);
            Assert.Equal((0.6f, 0.8f, 0f), ((float)Math.Round(dir.x, 4), (float)Math.Round(dir.y, 4), dir.z));
        }

        [Fact]
        public void GetPositionOnScreenScalesToTheReferenceHeightAroundTheCentre()
        {
            using (new GameHarness(boot: false))
            {
                Assert.Equal(Vector3.zero, new Vector3(1, 2, 3).GetPositionOnScreen());

                new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
                // The default Unity camera sits at the origin with a 60 degree vertical view, so
                // at depth 10 the top edge is 10 * tan(30). That edge must land at 667 above the
                // centre, with x at 0.
                float top = 10f * Mathf.Tan(30f * Mathf.Deg2Rad);
                Vector3 pos = new Vector3(0, top, 10).GetPositionOnScreen();

                Assert.Equal(0f, pos.x, 2);
                Assert.Equal(667f, pos.y, 1);
            }
        }

        // ---- Debug overlays and demos ----

        static void Press(KeyCode key)
        {
            // Holds the key for exactly one engine frame, then releases it.
            Input.SetKey(key, true);
            EngineLoop.Step();
            Input.SetKey(key, false);
        }

        [Fact]
        public void NetworkHudKeysStartAHostStopItAndStartAServer()
        {
            using (new GameHarness(boot: false))
            {
                var network = new GameObject("Network", typeof(NetworkManager), typeof(NetworkManagerHUD2));
                network.GetComponent<NetworkManager>().autoCreatePlayer = false;

                // H starts a host, so both server and client run, and X stops them. After S starts
                // a lone server, X is expected to leave that server running.
                Press(KeyCode.H);
                Assert.True(NetworkServer.active && NetworkClient.active);

                Press(KeyCode.X);
                Assert.False(NetworkServer.active || NetworkClient.active);

                Press(KeyCode.S);
                Press(KeyCode.X);
                Assert.True(NetworkServer.active);
                Assert.False(NetworkClient.active);
            }
        }

        [Fact]
        public void FpsOverlaysShowTheFrameRateAndDrawingDrawsALine()
        {
            using (new GameHarness(boot: false))
            {
                var counter = new GameObject("FPSCounter", typeof(FPSCounter));
                EngineLoop.Step();
                // The stepped engine is expected to report 60 frames per second, with one decimal.
                Assert.Equal("60.0 fps", GUI.lastLabel);
                UnityEngine.Object.DestroyImmediate(counter);

                new GameObject("ShowFPS", typeof(ShowFPS));
                EngineLoop.Step();
                // ShowFPS starts at 0. Run(1f) advances game time, and the sleep adds more than a
                // second of wall-clock time. The label must then show a positive whole number.
                Assert.Equal("FPS: 0", GUI.lastLabel);
                EngineLoop.Run(1f);
                Thread.Sleep(1100);
                EngineLoop.Step();
                Assert.Matches(@"^FPS: [1-9]\d*$", GUI.lastLabel);

                // DrawLine must add exactly one draw and leave GUI.color and GUI.matrix as they
                // were. The matrix is checked with the exact Compare.
                int drawn = GUI.drawCount;
                Matrix4x4 matrix = GUI.matrix;
                Drawing.DrawLine(new Vector2(0, 0), new Vector2(10, 10), Color.red, 2f);
                Assert.Equal(drawn + 1, GUI.drawCount);
                Assert.Equal(Color.white, GUI.color);
                Assert.True(GUI.matrix.Compare(ref matrix));
            }
        }

        [Fact]
        public void PivotRotationTurnsAndCursorOscillationSwingsWithGameTime()
        {
            using (new GameHarness(boot: false))
            {
                // At 90 degrees a second, one second of game time turns the pivot's forward from
                // +z to +x.
                var pivot = new GameObject("Pivot").AddComponent<PivotRotation>();
                pivot.rotationSpeed = 90f;
                var cursorObject = new GameObject("Cursor");
                cursorObject.transform.localPosition = new Vector3(0, 5, 0);
                var cursor = cursorObject.AddComponent<CursorOscillation>();
                // Adding CursorOscillation moves the cursor one unit along x at once, from 0 to 1,
                // with y kept at 5.
                Assert.Equal(new Vector3(1, 5, 0), cursorObject.transform.localPosition);
                cursor.speed = Mathf.PI / 2f;

                EngineLoop.Run(1f);

                Vector3 forward = pivot.transform.forward;
                Assert.Equal(1f, forward.x, 3);
                Assert.Equal(0f, forward.z, 3);
                // At a speed of pi/2, one second later x is expected at 2, one unit further out.
                Assert.Equal(2f, cursorObject.transform.localPosition.x, 2);
                Assert.Equal(5f, cursorObject.transform.localPosition.y);
            }
        }

        [Fact]
        public void GeneratePathBuildsATrailThatThePlayerWalksToItsEnd()
        {
            using (new GameHarness(boot: false))
            {
                var path = new GameObject("Path", typeof(SplineTrailRenderer), typeof(GeneratePath));
                var generator = path.GetComponent<GeneratePath>();
                generator.pointList = new List<Transform>();
                foreach (float x in new[] { -10f, 0f, 10f, 20f, 30f })
                {
                    var point = new GameObject("Point");
                    point.transform.position = new Vector3(x, 0, 0);
                    generator.pointList.Add(point.transform);
                }
                var trail = path.GetComponent<SplineTrailRenderer>();

                Input.SetKey(KeyCode.A, true); // held for several frames
                EngineLoop.Run(0.1f);
                Input.SetKey(KeyCode.A, false);
                // The expected length, 20, is that of the stretch from x 0 to 20, not of the whole
                // run across all five points.
                Assert.Equal(5, trail.spline.knots.Count);
                Assert.Equal(20f, trail.spline.Length(), 3);

                var player = new GameObject("Player").AddComponent<Player>();
                player.speed = 5f;
                player.trailReference = trail;
                EngineLoop.Run(1f);
                // At speed 5 the player is at x 5 after one second, which puts its start at x 0,
                // and it faces +x.
                Assert.Equal(5f, player.transform.position.x, 3);
                Assert.Equal(1f, player.transform.forward.x, 3);

                EngineLoop.Run(5f);
                // After five more seconds the player is expected to stop 0.1 short of x 20, with
                // the trail's maxLength at 0.1.
                Assert.Equal(19.9f, player.transform.position.x, 3);
                Assert.Equal(0.1f, trail.maxLength, 3);
            }
        }

        [Fact]
        public void ShowWidgetClickHidesOrShowsItsWidget()
        {
            using (new GameHarness(boot: false))
            {
                var widget = new GameObject("Panel").AddComponent<UIWidget>();
                var button = new GameObject("Button").AddComponent<ShowWidget>();
                button.widget = widget;
                button.show = false;

                // A click sets the widget's active state to the button's show flag: false hides
                // the widget, and true brings it back.
                UICamera.Click(button.gameObject);
                Assert.False(widget.gameObject.activeSelf);

                button.show = true;
                UICamera.Click(button.gameObject);
                Assert.True(widget.gameObject.activeSelf);
            }
        }
    }
}
