/*
 * Drives the squad screen and the chest screens by clicking and dragging through the GUI tree,
 * then compares what is shown with the player record on the test server. Lobby shapes that record
 * before the boot: it sets tutorial_completed, adds any extra fields and opens gold chests on the
 * server, so the game loads the extra units. Gui, Card and Text find objects by path or unit id
 * and throw if one is missing. DeckPosition reads the saved deck slot from the server, not from
 * the screen. The last test calls FreeChestManager directly, with no game.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using PlayerUnitsModule;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DeckAndChestTests
    {
        // A player who has done the tutorial, in the lobby; chestsOpened gold chests opened first
        // (in another session) give the player more cards.
        static GameHarness Lobby(string fields = null, int chestsOpened = 0)
        {
            // The boot is held back so that the server record can be changed before the game first
            // reads it.
            var game = new GameHarness(boot: false);
            // With fields "\"gold\":20000" the bundle becomes
            // "\"tutorial_completed\":true,\"gold\":20000"; with null only the tutorial flag is
            // sent.
            game.ServerUpdatePlayer("\"tutorial_completed\":true" + (fields == null ? "" : "," + fields));
            // Each opening on the server adds one unit, so eleven openings turn the starting six
            // units into seventeen.
            for (int i = 0; i < chestsOpened; i++)
                game.ServerGet("/chest/open/p1/gold");
            Program.Boot();
            game.UntilProfileLoaded();
            GameHarness.Until(() => PlayerUnitsManager.playerUnitsLoaded, 10f, "the units");
            return game;
        }

        static GameObject Gui(string path)
        {
            // Transform.Find returns null for a missing path, so a wrong path fails the test with
            // a null reference rather than an assertion.
            return GUIManager.instance.transform.Find(path).gameObject;
        }

        static GameObject Card(string unitId)
        {
            // Single throws when no card, or more than one card, carries the id, so a stale
            // duplicate card also fails the test.
            return UnitDragItem.allInstances.Single(c => c.unitID == unitId).gameObject;
        }

        static int DeckPosition(GameHarness game, string unitId)
        {
            // Reads the saved slot from the server, so the checks below prove what Apply saved,
            // not what the screen shows.
            return (int)game.ServerGet("/player_unit/p1").AsArray().Single(u => (string)u["_id"] == unitId)["battle_deck_position"];
        }

        [Fact]
        public void CardsDraggedIntoTheDeckSlotsAreSavedOnTheServer()
        {
            // Eleven chests give seventeen units in all; three sit in deck slots, so fourteen
            // cards fill the list.
            using (var game = Lobby("\"gold\":20000", 11))
            {
                Assert.True(UICamera.Click(Gui("BottomMenu/ArmyTab")));
                Assert.Equal(GUIManager.Panel.SquadSelection, GUIManager.CurrentPanel);
                Transform grid = Gui("SquadSelection/Scroll/Grid").transform;
                Assert.Equal(14, grid.GetComponentsInChildren<UnitDragItem>().Length);

                // 14 cards at 12 a page: two bullets; the next button turns to the second page.
                Transform bullets = Gui("SquadSelection/Bullets/Grid").transform;
                Transform selected = Gui("SquadSelection/Bullets/Selected").transform;
                Assert.Equal(2, bullets.GetComponentsInChildren<UIButton>().Length);
                // The first page has no page before it, so Prev stays hidden until Next is
                // clicked.
                Assert.False(Gui("SquadSelection/Prev").activeSelf);
                Assert.True(UICamera.Click(Gui("SquadSelection/Next")));
                // The Selected marker moves onto the bullet of the current page.
                Assert.Equal(bullets.GetChild(1).position, selected.position);
                Assert.True(Gui("SquadSelection/Prev").activeSelf);
                Assert.False(Gui("SquadSelection/Next").activeSelf);
                // Clicking a bullet jumps straight to its page and moves the marker back.
                Assert.True(UICamera.Click(bullets.GetChild(0).gameObject));
                Assert.Equal(bullets.GetChild(0).position, selected.position);

                // Into the empty slot, then onto the occupied first slot: its card goes back to the list.
                Assert.True(UICamera.Drag(Card("u6"), Gui("SquadSelection/Deck/Slot3")));
                // u1 held Slot0 and returns to the list, as the parent checks below show.
                Assert.True(UICamera.Drag(Card("u4"), Gui("SquadSelection/Deck/Slot0")));
                // And one dragged from its slot back onto the list leaves the deck.
                Assert.True(UICamera.Drag(Card("u2"), Gui("SquadSelection/Scroll")));
                // Waits until the units are marked as loaded again before the slots and the list
                // are read.
                GameHarness.Until(() => PlayerUnitsManager.playerUnitsLoaded, 10f, "the deck reply");
                Assert.Equal(grid, Card("u1").transform.parent);
                Assert.Equal(grid, Card("u2").transform.parent);
                Assert.Equal("u4", Gui("SquadSelection/Deck/Slot0").GetComponent<SelectionSlot>().unitID);

                Assert.True(UICamera.Click(Gui("SquadSelection/Apply")));
                Assert.Equal(GUIManager.Panel.MainMenu, GUIManager.CurrentPanel);
                // u6 and u4 are saved in the slots they were dropped into, u1 and u2 are saved as
                // -1 (out of the deck), and u3 is untouched at 2.
                Assert.Equal(3, DeckPosition(game, "u6"));
                Assert.Equal(0, DeckPosition(game, "u4"));
                Assert.Equal(-1, DeckPosition(game, "u1"));
                Assert.Equal(-1, DeckPosition(game, "u2"));
                Assert.Equal(2, DeckPosition(game, "u3"));
            }
        }

        [Fact]
        public void CardsFollowTheirUnitsUpdatesAndTheScreenWorksWithEmptiedOrMissingSlots()
        {
            // Fourteen chests give twenty units; after three are fused away, seventeen remain, and
            // fourteen of them are in the list.
            using (var game = Lobby("\"gold\":40000", 14))
            {
                Assert.True(UICamera.Click(Gui("BottomMenu/ArmyTab")));
                // u4, u5 and u6 fused into u1 while the screen is open: u1's card shows its new level.
                PlayerUnitsManager.UpgradeUnit("u1", new List<string> { "u4", "u5", "u6" });
                // The level changes only when the server's upgrade reply has been applied, so the
                // test waits for it rather than checking at once.
                GameHarness.Until(() => PlayerUnitsManager.GetPlayerUnit("u1").Level == 2, 10f, "the upgrade reply");
                // The card is not rebuilt by reopening the screen, so this checks that an open
                // card takes its unit's new level.
                Assert.Equal("2", Card("u1").GetComponent<UnitDragItem>().levelLabel.text);

                // An empty id only forgets the slot's unit: the empty slot still takes drops.
                Gui("SquadSelection/Deck/Slot3").GetComponent<SelectionSlot>().SetSlot(string.Empty);
                // The slot's collider stays enabled, which is what lets the slot still take drops.
                Assert.True(Gui("SquadSelection/Deck/Slot3").GetComponent<BoxCollider>().enabled);

                // With no deck slots at all, the 14 cards left still page.
                UnityEngine.Object.DestroyImmediate(Gui("SquadSelection/Deck"));
                Assert.True(UICamera.Click(Gui("BottomMenu/BattleTab")));
                Assert.True(UICamera.Click(Gui("BottomMenu/ArmyTab")));
                // One frame lets the reopened screen build its page bullets before they are read.
                EngineLoop.Step();
                Transform bullets = Gui("SquadSelection/Bullets/Grid").transform;
                Assert.True(UICamera.Click(bullets.GetChild(0).gameObject));
                Assert.True(UICamera.Click(Gui("SquadSelection/Next")));
                Assert.Equal(bullets.GetChild(1).position, Gui("SquadSelection/Bullets/Selected").transform.position);
            }
        }

        static string Text(string path)
        {
            // Reads the text of the label at the path, for comparison with the expected strings.
            return Gui(path).GetComponent<UILabel>().text;
        }

        [Fact]
        public void OpeningAGoldChestPaysShowsTheRewardsAndUpdatesBalancesAndUnits()
        {
            using (var game = Lobby())
            {
                Assert.True(UICamera.Click(Gui("MainMenu/ChestsButton")));
                // The chest list is filled in after the click, so the test waits until an item has
                // been selected.
                GameHarness.Until(() => ChestItem.m_SelectedItem != null, 5f, "the chests");
                // Next moves from the first chest to the second, the gold chest named Field Crate
                // at 800 gold.
                Assert.True(UICamera.Click(Gui("MainMenu/Chests/Next")));
                Assert.Equal("Field Crate", Text("MainMenu/Chests/Name"));
                Assert.Equal("800", Text("MainMenu/Chests/Cost"));

                Assert.True(UICamera.Click(Gui("MainMenu/Chests/Unlock")));
                Assert.True(Gui("ChestUnlockDialog").activeSelf);
                // Tapping the chest in the dialog starts the opening; the rewards come once the
                // server has answered.
                Assert.True(UICamera.Click(Gui("ChestUnlockDialog/UnlockStart/Chest")));
                GameHarness.Until(() => Gui("CollectDialog/Gold").activeInHierarchy, 10f, "the gold reward");
                // Read right after the opening, so the record already holds the gold and keys the
                // chest gave.
                JsonNode player = game.ServerGet("/player");
                int gold = (int)player["gold"];
                // A new player starts with 1000 gold, and the chest costs 800, so 200 remains; the
                // reward shown is the new balance minus 200, e.g. a balance of 1150 shows "+950".
                Assert.Equal("+" + (gold - 200), Text("CollectDialog/Gold/Amount"));
                Assert.True(UICamera.Click(Gui("CollectDialog/Gold/Collect")));
                Assert.True(Gui("CollectDialog/Unit").activeInHierarchy);
                JsonArray units = game.ServerGet("/player_unit/p1").AsArray();
                // One unit is added to the starting six, and it is the last one in the server's
                // list.
                Assert.Equal(7, units.Count);
                Assert.Equal((string)units[6]["unit_type"], Text("CollectDialog/Unit/Type"));
                Assert.True(UICamera.Click(Gui("CollectDialog/Unit/Collect")));
                // One golden key is added to the single key the player starts with, which gives
                // the 2 checked below.
                Assert.Equal("+1", Text("CollectDialog/Keys/Amount"));
                Assert.True(UICamera.Click(Gui("CollectDialog/Keys/Collect")));
                // Collecting the last reward closes both dialogs.
                Assert.False(Gui("CollectDialog").activeSelf);
                Assert.False(Gui("ChestUnlockDialog").activeSelf);

                Assert.Equal(gold.ToString(), Text("MainMenu/TopMenu/Gold"));
                Assert.Equal("2", Text("MainMenu/TopMenu/GoldenKeys"));
                Assert.Equal(2, (int)player["golden_keys"]);
                Assert.Equal(7, PlayerUnitsManager._playerunits.Count);
                // What is left is not enough for another.
                Assert.False(Gui("MainMenu/Chests/Unlock").GetComponent<UIButton>().isEnabled);
            }
        }

        [Fact]
        public void TappingTheChestTwiceShowsEachRewardUntilItIsCollected()
        {
            // 5000 gold pays for two gold chests, so a second opening is possible after the first.
            using (var game = Lobby("\"gold\":5000"))
            {
                Assert.True(UICamera.Click(Gui("MainMenu/ChestsButton")));
                GameHarness.Until(() => ChestItem.m_SelectedItem != null, 5f, "the chests");
                Assert.True(UICamera.Click(Gui("MainMenu/Chests/Next")));
                Assert.True(UICamera.Click(Gui("MainMenu/Chests/Unlock")));
                Assert.True(UICamera.Click(Gui("ChestUnlockDialog/UnlockStart/Chest")));
                GameHarness.Until(() => Gui("CollectDialog/Gold").activeInHierarchy, 10f, "the first chest's gold");
                // The rewards come one after another, so each must be collected, in this order,
                // before the next opening.
                foreach (string reward in new[] { "Gold", "Unit", "Keys" })
                    Assert.True(UICamera.Click(Gui("CollectDialog/" + reward + "/Collect")));

                // The second chest's first tap plays the tap animation; the next tap cuts it short.
                Assert.True(UICamera.Click(Gui("MainMenu/Chests/Unlock")));
                Assert.True(UICamera.Click(Gui("ChestUnlockDialog/UnlockStart/Chest")));
                // The second tap comes before the animation ends and skips the rest of it.
                Assert.True(UICamera.Click(Gui("ChestUnlockDialog/UnlockStart/Chest")));
                GameHarness.Until(() => Gui("CollectDialog/Gold").activeInHierarchy, 10f, "the gold reward");
                // One more second of frames shows that the gold reward stays up until it is
                // collected, even after the skipped animation.
                EngineLoop.Run(1f);
                Assert.True(Gui("CollectDialog/Gold").activeInHierarchy);
            }
        }

        [Fact]
        public void TheServerRefusingAChestEndsTheSequenceWithNothingAwarded()
        {
            using (var game = Lobby())
            {
                // Another session spends the gold the lobby still shows.
                game.ServerGet("/chest/open/p1/gold");
                Assert.True(UICamera.Click(Gui("MainMenu/ChestsButton")));
                GameHarness.Until(() => ChestItem.m_SelectedItem != null, 5f, "the chests");
                Assert.True(UICamera.Click(Gui("MainMenu/Chests/Next")));
                // The Unlock click opens the dialog and sends the opening, which the server
                // refuses for lack of gold.
                Assert.True(UICamera.Click(Gui("MainMenu/Chests/Unlock")));
                Assert.True(Gui("ChestUnlockDialog").activeSelf);

                // The dialog closes by itself after the refusal, with no tap on the chest.
                GameHarness.Until(() => !Gui("ChestUnlockDialog").activeSelf, 10f, "the dialog to close");
                EngineLoop.Run(1f);
                Assert.False(Gui("CollectDialog").activeSelf);
                // The display and the loaded units keep their old values, 1000 gold and six units,
                // while the server holds seven units from the other session's opening.
                Assert.Equal("1000", Text("MainMenu/TopMenu/Gold"));
                Assert.Equal(6, PlayerUnitsManager._playerunits.Count);
                Assert.Equal(7, game.ServerGet("/player_unit/p1").AsArray().Count);
            }
        }

        [Fact]
        public void TheFreeChestLeavesTheStackAndShowsWhenTheNextIsDue()
        {
            using (var game = Lobby())
            {
                UILabel count = Gui("MainMenu/ChestsButton/Count").GetComponent<UILabel>();
                Assert.True(count.enabled);
                // A new player has one free chest waiting, shown as the count on the chests
                // button.
                Assert.Equal("1", count.text);
                Assert.True(UICamera.Click(Gui("MainMenu/ChestsButton")));
                GameHarness.Until(() => ChestItem.m_SelectedItem != null, 5f, "the chests");
                Assert.Equal("Supply Box", Text("MainMenu/Chests/Name"));
                UILabel timer = Gui("MainMenu/Chests/Timer").GetComponent<UILabel>();
                // The countdown stays hidden while a free chest can be taken.
                Assert.False(timer.enabled);

                Assert.True(UICamera.Click(Gui("MainMenu/Chests/Unlock")));
                Assert.True(UICamera.Click(Gui("ChestUnlockDialog/UnlockStart/Chest")));
                GameHarness.Until(() => Gui("CollectDialog/Gold").activeInHierarchy, 10f, "the gold reward");
                Assert.True(UICamera.Click(Gui("CollectDialog/Gold/Collect")));
                // The free chest gives gold and a unit but no keys, so the dialog closes after the
                // second collect.
                Assert.True(UICamera.Click(Gui("CollectDialog/Unit/Collect")));
                Assert.False(Gui("ChestUnlockDialog").activeSelf);
                // Taking the chest empties the server's stack of free chests.
                Assert.Equal(0, (int)game.ServerGet("/player")["stack"]);

                // After 1.5 seconds the screen has switched from the empty stack to the countdown.
                EngineLoop.Run(1.5f);
                Assert.False(count.enabled);
                Assert.False(Gui("MainMenu/Chests/Unlock").activeSelf);
                Assert.True(timer.enabled);
                // The stack has just been emptied, so the text shows the full four-hour wait with
                // no minutes gone.
                Assert.Equal("NEXT AVAILABLE IN: 4H 0MIN", timer.text);
            }
        }

        [Fact]
        public void AChestStatusLoadedBeforeTheIntervalIsTimedAndCappedWhenTheIntervalComes()
        {
            // In the order ProfileManager and the game config may give them.
            foreach (int stack in new[] { 0, 5 })
            {
                // Both flags are cleared so that each pass starts from nothing, since
                // FreeChestManager keeps its state in statics.
                FreeChestManager.intervalInited = FreeChestManager.chestStatusInited = false;
                // The status is given before the interval, so the timing and the cap can only be
                // worked out once the interval call comes.
                FreeChestManager.InitChestStatus(System.DateTime.UtcNow, stack);
                FreeChestManager.InitChestInterval(System.TimeSpan.FromHours(4), 3);
                // An empty stack holds 0 chests, while a stack of 5 is capped to the 3 given with
                // the interval.
                Assert.Equal(stack == 0 ? 0 : 3, FreeChestManager.currentChestAmount);
                if (stack == 0)
                    Assert.True(FreeChestManager.nextChestReceiveTime > System.DateTime.UtcNow.AddHours(3.9));
            }
        }
    }
}
