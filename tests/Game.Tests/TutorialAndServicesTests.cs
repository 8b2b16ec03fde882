/*
 * Drives the game end to end through a test harness and checks what each action leaves behind.
 * Each test boots or prepares the game, then clicks and drags NGUI widgets found by their path
 * under the GUI manager. Between steps it waits on conditions with GameHarness.Until. It then
 * checks the UI, the recorded DeltaDNA events, the audio manager, the scheduled notifications and
 * the player saved on the server. The helpers build on one another: Veteran marks the tutorial
 * done on the server before booting, StartCampaignBattle goes from the main menu into a match, and
 * Show, Dismiss and Arrow wait on the tutorial's bubble and arrows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Area730.Notifications;
using DeltaDNA;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class TutorialAndServicesTests
    {
        /// <summary>
        /// A path that matches nothing makes Transform.Find return null, so the .gameObject access
        /// throws instead of returning a missing object.
        /// </summary>
        static GameObject Gui(string path) { return GUIManager.instance.transform.Find(path).gameObject; }

        static GameEvent Sent(string name, string key, object value)
        {
            // Returns the first recorded event with that name whose parameter equals the value, or
            // null when none does. It uses object.Equals, so a boxed int such as 1 matches another
            // boxed 1.
            return DDNA.RecordedEvents.FirstOrDefault(e => e.Name == name && Equals(e.Parameters[key], value));
        }

        // A player who has done the tutorial boots into the main menu.
        static GameHarness Veteran()
        {
            // The harness starts unbooted so the server's player can be changed first.
            // ServerUpdatePlayer must come before Program.Boot, or the loaded profile would not
            // yet carry tutorial_completed.
            var game = new GameHarness(boot: false);
            game.ServerUpdatePlayer("\"tutorial_completed\":true");
            Program.Boot();
            game.UntilProfileLoaded();
            return game;
        }

        static void StartCampaignBattle()
        {
            Assert.True(UICamera.Click(Gui("MainMenu/CampaignButton")));
            EngineLoop.Run(1f);
            Assert.True(UICamera.Click(Gui("MainMenu/Campaign/Battle")));
            // The null check comes first because the condition is polled from before any match
            // manager exists; 60 is the wait's limit.
            GameHarness.Until(() => MatchManager.instance != null && MatchManager.instance.matchStarted, 60f, "the campaign match");
        }

        // The spot of the screen (in the UI) over a point of the battlefield, where a finger lets go.
        static GameObject Battlefield(Vector3 world)
        {
            // The point is projected to screen pixels with the main camera, then back into the UI
            // camera's space at depth 0. A drag that ends on the returned object therefore lets go
            // over that battlefield point. Each call makes a new object.
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            var point = new GameObject("Battlefield");
            point.transform.position = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0));
            return point;
        }

        static string Bubble()
        {
            TutorialUI ui = GameHarness.Find<TutorialUI>();
            // The middle box wins when both boxes are shown. It gives null when neither is active,
            // which Show treats as not yet.
            return ui.MiddleTextBox.activeInHierarchy ? ui.MiddleLabel.text : ui.TopTextBox.activeInHierarchy ? ui.TopLabel.text : null;
        }

        // An arrow comes to point at the target.
        static void Arrow(string target)
        {
            // The limit here is 1, so the arrow must follow the step's bubble almost at once.
            GameHarness.Until(() => Gui(target).GetComponentInChildren<TutorialHLArrow>() != null, 1f, "an arrow at " + target);
        }

        static void Show(string text)
        {
            // It matches by prefix, because the bubbles' full texts run on past the start given.
            GameHarness.Until(() => Bubble() != null && Bubble().StartsWith(text), 60f, "the bubble '" + text + "'");
        }

        // Waits for the speech bubble and taps it away.
        static void Dismiss(string text)
        {
            Show(text);
            // Tapping the tutorial UI closes the bubble. Click's result says whether anything took
            // the tap, which is how a later line checks that no bubble is left.
            Assert.True(UICamera.Click(Gui("TutorialUI")));
        }

        // What an arrow points at, or from.
        static GameObject End(TutorialHLArrow arrow, string end)
        {
            // It reads the arrow's private instance field named by end, such as "fromHighlight" or
            // "toHighlight". A wrong name makes GetField return null and GetValue throw.
            return (GameObject)typeof(TutorialHLArrow).GetField(end, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(arrow);
        }

        static void Deploy(Vector3 at)
        {
            // Drags the first deploy slot's card onto the battlefield point.
            Assert.True(UICamera.Drag(Gui("InGame/Deploy/Grid/Slot0"), Battlefield(at)));
        }

        static void Move(Vector3 to)
        {
            // Drags the first squad's health widget to the battlefield point, which orders that
            // squad to move there.
            Assert.True(UICamera.Drag(Gui("InGame/Health0"), Battlefield(to), 30));
        }

        [Fact]
        public void ANewPlayerIsGuidedThroughTheFirstMatchAndTheTutorialIsSavedAsDone()
        {
            // Without boot: false the harness boots the game itself.
            using (var game = new GameHarness())
            {
                GameHarness.CreatePlayScene();
                Show("\"Know thy self, know thy enemy.");
                // The timer is kept so the test can check that the tutorial hides it and that
                // ending the tutorial shows it again.
                UILabel timer = new GameObject("Timer", typeof(UILabel)).AddComponent<TimeLeftUpdater>().GetComponent<UILabel>(); // a timer with its label on its own object
                // Seeding again after boot makes the rest of the match repeat the same random
                // choices on every run.
                UnityEngine.Random.InitState(1); // the game seeds from the clock at boot
                // The supply display stays hidden until the supply step, which turns it on.
                Assert.False(Gui("InGame/Supply").activeSelf);
                UICamera.Click(Gui("InGame/Back")); // no way out of the tutorial
                Assert.Equal(GUIManager.Panel.InGame, GUIManager.CurrentPanel);
                Dismiss("\"Know thy self");

                Show("These are [FFDB32]SUPPLY[-] points");
                Arrow("InGame/Map/Supply1");
                Arrow("InGame/Map/Supply2");
                Assert.True(Gui("InGame/Supply").activeSelf);
                Assert.False(timer.gameObject.activeInHierarchy && timer.enabled); // hidden during the tutorial
                Dismiss("These are [FFDB32]SUPPLY[-] points");
                Dismiss("Let's capture them");
                Assert.False(UICamera.Click(Gui("TutorialUI"))); // no bubble: taps reach the battlefield
                Arrow("InGame/Map/Supply1");
                Deploy(new Vector3(-25, 0, 10));

                Dismiss("Move your Rifleman to the next [FFDB32]SUPPLY POINT[-]");
                Arrow("InGame/Map/Supply2");
                // The player's deployed squad is the team 0 squad that has characters. The arrow
                // to Supply2 must start from it.
                Squad rifles = Squad.allInstances.Single(q => q.team == 0 && q.characters != null);
                Assert.Same(rifles.gameObject, End(Gui("InGame/Map/Supply2").GetComponentInChildren<TutorialHLArrow>(), "fromHighlight"));
                Move(new Vector3(25, 0, -10));

                Show("Let's win this battle!\n\nCapture the VICTORY POINT");
                Arrow("InGame/Map/Victory");
                Dismiss("Let's win this battle!");
                Move(new Vector3(0, 0, 0.5f));

                Show("You captured the VICTORY POINT!");
                Arrow("InGame/Points1");
                // No enemy squad exists until the enemy step. After that there is one, and after
                // "More enemies!" there are two.
                Assert.Equal(0, Squad.allInstances.Count(q => q.team == 1));
                Dismiss("You captured the VICTORY POINT!");
                Show("The enemy is attacking us!");
                GameHarness.Until(() => Gui("InGame").GetComponentsInChildren<TutorialHLArrow>().Any(a => a.hlType == eHighlightType.ENEMY_UNIT
                    && End(a, "toHighlight") == Squad.allInstances.Single(q => q.team == 1).gameObject), 2f, "the arrow at the enemy");
                Dismiss("The enemy is attacking us!");
                Assert.Equal(1, Squad.allInstances.Count(q => q.team == 1));
                Dismiss("More enemies!");
                Arrow("InGame/Deploy/Grid/Slot0");
                Assert.Equal(2, Squad.allInstances.Count(q => q.team == 1));
                Deploy(new Vector3(0, 0, 0.5f));

                Dismiss("VICTORY");
                Assert.Equal(0, MatchManager.instance.team1score);
                GameHarness.Until(() => GUIManager.CurrentPanel == GUIManager.Panel.MainMenu, 10f, "the main menu");
                // It polls the server's saved player until tutorial_completed is true, so the flag
                // has to be sent as well as set locally.
                GameHarness.Until(() => (bool)game.ServerGet("/player")["tutorial_completed"], 10f, "the saved tutorial");
                Assert.False(TutorialManager.Instance.IsInTutorial());
                // One more engine step runs before the timer is checked in the main menu.
                EngineLoop.Step();
                Assert.True(timer.gameObject.activeSelf && timer.enabled); // hidden for the tutorial only
                // Only steps numbered 3 and up are kept. Enumerable.Range(3, 21) is 3 through 23,
                // so each of these steps must be recorded exactly once, in order, with none
                // skipped or repeated.
                int[] steps = DDNA.RecordedEvents.Where(e => e.Name == "tutorialStep").Select(e => (int)e.Parameters["tutorialStepNumber"]).Where(n => n >= 3).ToArray();
                Assert.Equal(Enumerable.Range(3, 21), steps);
            }
        }

        [Fact]
        public void BootStartsAnalyticsWithTheBuildKeyAndRecordsTheLoadingStep()
        {
            using (var game = new GameHarness())
            {
                // Analytics must have started and sent its boot events by the time the profile has
                // loaded.
                game.UntilProfileLoaded();

                Assert.True(DDNA.Instance.HasStarted);
                Assert.Equal("YOUR_DELTADNA_API_KEY", DDNA.Instance.EnvironmentKey);
                GameEvent loading = Sent("loading", "loadingStepName", "Authenticating");
                Assert.NotNull(loading);
                Assert.Equal("PRE", loading.Parameters["loadingPoint"]);
                // This is the harness's first boot, so the session count is 1.
                Assert.Equal(1, loading.Parameters["sessionCount"]);
                Assert.Equal("WIFI", loading.Parameters["networkType"]);
                // Boot also records the tutorial's loading step, even before any tutorial is
                // shown.
                Assert.NotNull(Sent("tutorialStep", "tutorialStepName", "Tutorial loading starts"));
            }
        }

        [Fact]
        public void MusicFollowsTheSceneAndTheDefeatSoundComesFromThePool()
        {
            using (var game = Veteran())
            {
                AudioManager audio = AudioManager.instance;
                GameHarness.Until(() => SceneManager.GetActiveScene().name == "Lobby", 5f, "the menu scene");
                Assert.Same(audio.menuMusic, audio.musicSource.clip);
                Assert.True(audio.musicSource.isPlaying);

                StartCampaignBattle();
                Assert.Same(audio.battleMusic, audio.musicSource.clip);
                Assert.True(audio.ambientSource.isPlaying);

                // Leaving by Back counts as a defeat. The defeat sound borrows one source from the
                // pool, so the count drops by one; after one engine step the source is back and
                // the count is restored.
                int pooled = audio.audioSourcePool.Count;
                Assert.True(UICamera.Click(Gui("InGame/Back")));
                GameHarness.Until(() => SceneManager.GetActiveScene().name == "Lobby", 5f, "back to the menu scene");
                Assert.Equal(GUIManager.Panel.DefeatScreen, GUIManager.CurrentPanel);
                Assert.Same(audio.menuMusic, audio.musicSource.clip);
                Assert.False(audio.ambientSource.isPlaying);
                Assert.Equal(pooled - 1, audio.audioSourcePool.Count);
                EngineLoop.Step();
                Assert.Equal(pooled, audio.audioSourcePool.Count);
            }
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(1, 0)]
        public void OnlyANewPlayerGetsTheComeBackNotification(int earlierSessions, int scheduled)
        {
            // The test treats each GET of /player before boot as an earlier session. With 0 of
            // them exactly one notification is scheduled; with 1 none is.
            using (var game = new GameHarness(boot: false))
            {
                for (int i = 0; i < earlierSessions; i++)
                    game.ServerGet("/player");
                Program.Boot();
                game.UntilProfileLoaded();

                Assert.Equal(scheduled, AndroidNotifications.Scheduled.Count);
                if (scheduled > 0)
                {
                    Notification n = AndroidNotifications.Scheduled[0];
                    Assert.Equal("Come back today to get double XP for a day!", n.Body);
                    // The notification is set to fire one day after boot.
                    Assert.Equal(System.TimeSpan.FromDays(1), n.Delay);
                }
            }
        }

        [Fact]
        public void AfterAPlayedGameTheRatePromptShowsOnce()
        {
            using (var game = Veteran())
            {
                // A fresh install: no feedback given yet.
                PlayerPrefs.DeleteKey("GaveFeedback");
                // The cached static flag is reset as well as the saved key, so both say that no
                // feedback has been given.
                typeof(FeedbackForm).GetField("gaveFeedback", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
                StartCampaignBattle();
                Assert.True(UICamera.Click(Gui("InGame/Back")));
                GameHarness.Until(() => GUIManager.CurrentPanel == GUIManager.Panel.DefeatScreen, 5f, "the results");

                Assert.True(UICamera.Click(Gui("Results/Continue")));
                Assert.Equal(GUIManager.Panel.RateGamePanel, GUIManager.CurrentPanel);
                Assert.True(Gui("RateGame").activeInHierarchy);
                // Once the prompt has shown, it must not ask again.
                Assert.False(FeedbackForm.ShouldPrompt());

                Assert.True(UICamera.Click(Gui("RateGame/Like")));
                Assert.NotNull(Sent("userFeedback", "userFeedback", "LIKE"));
                Assert.Equal(GUIManager.Panel.MainMenu, GUIManager.CurrentPanel);
                Assert.False(Gui("RateGame").activeInHierarchy);
            }
        }

        [Fact]
        public void ABannerClickOpensItsLink()
        {
            using (new GameHarness(boot: false))
            {
                OpenURL banner = Banner(new List<string> { "https://example.com/a", "https://example.com/b" }, new List<string> { "a", "b" });
                Assert.True(UICamera.Click(banner.gameObject));
                // The opened link is the one at the same index as the icon's sprite name. For
                // sprite "b", IndexOf gives 1, so the second URL is expected.
                Assert.Equal(banner.androidURLs[banner.spriteNames.IndexOf(banner.icon.spriteName)], Application.lastOpenedURL);

                // A banner with one link but two sprites hides itself instead of showing.
                Assert.False(Banner(new List<string> { "https://example.com/c" }, new List<string> { "c", "d" }).gameObject.activeSelf);
            }
        }

        // A promotion banner as a scene holds it: links and icons set before it shows.
        static OpenURL Banner(List<string> urls, List<string> sprites)
        {
            // The BoxCollider gives UICamera's raycast something to hit. The object is kept
            // inactive while its fields are set, so code that runs on activation sees them filled.
            var go = new GameObject("Banner", typeof(BoxCollider));
            go.SetActive(false);
            OpenURL banner = go.AddComponent<OpenURL>();
            banner.icon = go.AddComponent<UISprite>();
            banner.androidURLs = urls;
            banner.spriteNames = sprites;
            go.SetActive(true);
            return banner;
        }
    }
}
