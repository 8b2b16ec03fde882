/*
 * Plays the tutorial match to test squads: deploying units by dragging cards, selecting and
 * routing squads, slowing while turning, and targeting by infantry, rangers and a tank.
 * TutorialMatch boots the game, builds the play scene and waits for the match to start. Deploy
 * drags a GUI card onto a world point, which Battlefield turns into a UI position. It returns the
 * newly spawned squad, or null when nothing spawned. The tests advance game time through
 * EngineLoop and wait on conditions with GameHarness.Until.
 */
using System.Linq;
using CharacterModule;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SquadTests
    {
        /// <summary>
        /// A wrong path makes Transform.Find return null, so .gameObject then throws.
        /// </summary>
        static GameObject Gui(string path) { return GUIManager.instance.transform.Find(path).gameObject; }

        static GameHarness TutorialMatch()
        {
            var game = new GameHarness();
            GameHarness.CreatePlayScene();
            GameHarness.Until(() => MatchManager.instance != null && MatchManager.instance.matchStarted, 60f, "the match");
            return game;
        }

        // The spot of the screen (in the UI) over a point of the battlefield, where a finger lets go.
        static GameObject Battlefield(Vector3 world)
        {
            // The world point is projected by the main camera to screen pixels, then back out
            // through the UI camera at depth 0, so the drop lands over the same battlefield spot.
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            var point = new GameObject("Battlefield");
            point.transform.position = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0));
            return point;
        }

        static Squad Deploy(string slot, Vector3 at)
        {
            // Last() needs at least one squad already present. If the last entry is unchanged
            // after the drag, nothing spawned and null is returned, but the drag itself must
            // succeed either way.
            Squad last = Squad.allInstances.Last();
            Assert.True(UICamera.Drag(Gui("InGame/Deploy/Grid/" + slot), Battlefield(at)));
            return Squad.allInstances.Last() != last ? Squad.allInstances.Last() : null;
        }

        [Fact]
        public void DraggingAUnitCardOntoTheBattlefieldPaysManpowerAndSendsItsSquadThere()
        {
            using (var game = TutorialMatch())
            {
                var drop = new Vector3(-25, 0, 10);
                int manpower = MatchManager.instance.GetManPower(0);
                string cost = Gui("InGame/Deploy/Grid/Slot0/Cost").GetComponent<UILabel>().text;

                Squad squad = Deploy("Slot0", drop);

                Assert.Equal("30", cost);
                Assert.Equal(manpower - 30, MatchManager.instance.GetManPower(0));
                Assert.Equal(0, squad.team);
                Character rifleman = Assert.Single(squad.characters);
                Assert.Equal(CharacterManager.CharacterTypes.LIGHT_INFANTRY, rifleman.characterType);
                Assert.Equal(100f, rifleman.health);
                // The squad appears near x -50 and then has to walk to the drop point.
                Assert.Equal(-50f, squad.transform.position.x, 0);
                GameHarness.Until(() => Vector3.Distance(squad.transform.position, drop) < 2f, 20f, "the squad at the drop point");
                // The grid must still hold 4 cards and the drag root must be empty, so no dragged
                // copy is left behind.
                Assert.Equal(4, Gui("InGame/Deploy/Grid").transform.childCount);
                Assert.Equal(0, Gui("DragRoot").transform.childCount);

                // The mortar team costs 70, more than is left: nothing is spawned or paid.
                manpower = MatchManager.instance.GetManPower(0);
                // This guards the check below, because with 70 or more manpower the mortar would
                // deploy.
                Assert.True(manpower < 70);
                Assert.Null(Deploy("Slot1", drop));
                Assert.Equal(manpower, MatchManager.instance.GetManPower(0));
            }
        }

        [Fact]
        public void ATapOrTheHealthBarSelectsASquadAndADragFromTheBarDrawsThePathItWalks()
        {
            using (var game = TutorialMatch())
            {
                // Two rifle squads are placed a second apart, and the slot 0 health bar then
                // follows the later one.
                Squad first = Deploy("Slot0", new Vector3(-25, 0, 10));
                EngineLoop.Run(1f);
                Squad second = Deploy("Slot0", new Vector3(-25, 0, -10));
                EngineLoop.Run(1f);
                GameObject bar = Gui("InGame/Health0");
                Assert.Same(second, bar.GetComponent<HealthBar>().targetSquad);

                Gesture.RaiseTouchUp(Camera.main.WorldToScreenPoint(first.transform.position));
                Assert.True(first.IsSelected());
                Assert.False(second.IsSelected());

                Assert.True(UICamera.Click(bar));
                Assert.True(second.IsSelected());
                Assert.False(first.IsSelected());

                // The drag must draw a path of more than ten knots ending east of x 5, toward the
                // target at x 10. The selected second squad is then expected within 2 of the
                // path's end.
                Assert.True(UICamera.Drag(bar, Battlefield(new Vector3(10, 0, -5)), 30));
                var knots = bar.GetComponent<LinePath>().trail.spline.knots;
                Assert.True(knots.Count > 10);
                Vector3 end = knots.Last().position;
                Assert.True(end.x > 5f);
                GameHarness.Until(() => ToolKit.Distance2D(second.transform.position, end) < 2f, 30f, "the squad at the end of its path");
            }
        }

        [Fact]
        public void AWalkingSquadOrderedOffToTheSideSlowsWhileItTurnsAndOneWithoutUnitsStands()
        {
            using (var game = TutorialMatch())
            {
                Squad squad = Deploy("Slot0", new Vector3(10, 0, 10));
                // Waiting until the squad is past x -30 means it is already walking, so the next
                // step is a full-speed one.
                GameHarness.Until(() => squad.transform.position.x > -30f, 20f, "the squad on its way east");
                Vector3 before = squad.transform.position;
                EngineLoop.Step();
                float fullStep = (squad.transform.position - before).magnitude;

                // A new point 10 ahead and 20 to the left: the squad faces it at about 60 degrees.
                before = squad.transform.position;
                // 20 to the side of 10 ahead is atan(20/10), about 63 degrees. The step taken
                // while turning must be between 30% and 70% of the full step.
                squad.movement.CallCmdWantPosition(before + new Vector3(10, 0, 20));
                EngineLoop.Step();
                Assert.InRange((squad.transform.position - before).magnitude, 0.3f * fullStep, 0.7f * fullStep);

                // A squad as the spawn makes it, before its units are in, has no unit to walk by.
                squad.characters = new Character[1];
                Assert.False(squad.isCharacterValid);
            }
        }

        [Fact]
        public void SquadsFacingEachOtherInRangeShootUntilAUnitDies()
        {
            using (var game = TutorialMatch())
            {
                // The riflemen hold the first supply point; the enemy is ordered up to them, as the bot orders its squads.
                var point = new Vector3(25, 0, -10);
                // Team 1 gets a light infantry squad at the supply point. It becomes the last
                // entry in Squad.allInstances, and Health1 is the bar that follows it.
                MatchManager.instance.SpawnBotAt(1, CharacterManager.CharacterTypes.LIGHT_INFANTRY, 1, 1, point, point);
                Squad enemy = Squad.allInstances.Last();
                HealthBar enemyBar = Gui("InGame/Health1").GetComponent<HealthBar>();
                Assert.Same(enemy, enemyBar.targetSquad);
                var held = new Vector3(-20, 0, 10);
                Squad player = Deploy("Slot0", held);
                GameHarness.Until(() => ToolKit.Distance2D(player.transform.position, held) < 2f, 30f, "the riflemen at their point");
                // The enemy is sent to stand 12 east of the riflemen.
                enemy.GetComponent<SquadMovement>().CallCmdWantPosition(held + new Vector3(12, 0, 0));
                Character ours = player.characters[0], theirs = enemy.characters[0];

                GameHarness.Until(() => !ours.isAlive || !theirs.isAlive, 40f, "a unit to die");
                // Both units must be hurt before one dies, so the fire went both ways. The dead
                // unit has 0 health and has left Character.allInstances.
                Assert.True(ours.health < 100f && theirs.health < 100f);
                Character dead = ours.isAlive ? theirs : ours;
                Assert.Equal(0f, dead.health);
                Assert.DoesNotContain(dead, Character.allInstances);
                // One more step lets the enemy bar show its lower health.
                EngineLoop.Step();
                Assert.True(enemyBar.healthBar.value < 1f);
            }
        }

        [Fact]
        public void WalkingRangersLockOnAnEnemyAheadAndNotOnOneBehind()
        {
            using (var game = TutorialMatch())
            {
                // The rangers walk east past an enemy who holds his ground beside their way (no bot orders
                // him); their squad is made to see all around, so only their weapons' facing decides the lock.
                MatchManager.instance.SpawnBotAt(1, CharacterManager.CharacterTypes.HEAVY_INFANTRY, 1, 1, new Vector3(25, 0, -10), new Vector3(25, 0, -10));
                Object.Destroy(Squad.allInstances.Last().GetComponent<BotAI>());
                // The rangers start at x 5 and head for x 50 along z -14. They pass the enemy at x
                // 25, z -10, about 4 to the side.
                MatchManager.instance.SpawnBotAt(0, CharacterManager.CharacterTypes.RANGER, 1, 1, new Vector3(5, 0, -14), new Vector3(50, 0, -14));
                Squad rangers = Squad.allInstances.Last();
                rangers.shootAI.fov = 360f;
                EngineLoop.Step();
                Character ranger = rangers.characters[0];

                GameHarness.Until(() => ranger.transform.position.x > 12f, 10f, "the rangers on their way");
                Assert.True(ranger.navAgent.velocity.magnitude > 1f);
                Assert.True(rangers.shootAI.hasVisibleTarget);
                Assert.True(rangers.shootAI.targetLocked);

                // Past x 33 the enemy is some 8 behind. It is still visible with the 360 degree
                // view, but the lock must be gone.
                GameHarness.Until(() => ranger.transform.position.x > 33f, 10f, "the rangers past the enemy");
                Assert.True(ranger.navAgent.velocity.magnitude > 1f);
                Assert.True(rangers.shootAI.hasVisibleTarget);
                Assert.False(rangers.shootAI.targetLocked);
            }
        }

        [Fact]
        public void ATanksTurretTurnsToItsTargetBeforeItFires()
        {
            using (var game = TutorialMatch())
            {
                // The tank faces east; the enemy holds his ground ahead and to its right.
                MatchManager.instance.SpawnBotAt(0, CharacterManager.CharacterTypes.M4_SHERMAN, 1, 1, new Vector3(-20, 0, -20), new Vector3(-20, 0, -20));
                Squad tank = Squad.allInstances.Last();
                // From the tank at (-20,-20), the enemy at (-5,-28) is 15 east and 8 toward -z.
                // That is atan(8/15), about 28 degrees right of east, inside the 20 to 40 degree
                // check.
                MatchManager.instance.SpawnBotAt(1, CharacterManager.CharacterTypes.LIGHT_INFANTRY, 1, 1, new Vector3(-5, 0, -28), new Vector3(-5, 0, -28));
                Squad enemy = Squad.allInstances.Last();
                Object.Destroy(enemy.GetComponent<BotAI>());

                GameHarness.Until(() => tank.shootAI.hasVisibleTarget, 10f, "the target in sight");
                float seen = Time.time;
                GameHarness.Until(() => tank.shootAI.canShootTarget, 10f, "the turret on its target");
                // More than half a second must pass between first sight and canShootTarget.
                Assert.True(Time.time - seen > 0.5f, "turned in " + (Time.time - seen) + " s"); // turning, not snapping
                Transform turret = tank.characters[0].GetComponent<TankTurretAI>().turretBone;
                Vector3 heading = turret.rotation * Vector3.down; // the model is z-up, its barrel along -y
                Vector3 toEnemy = enemy.characters[0].transform.position - turret.position;
                // Both vectors are flattened so the 5 degree check compares only the horizontal
                // aim.
                heading.y = toEnemy.y = 0f;
                Assert.InRange(Vector3.Angle(heading, toEnemy), 0f, 5f);
                // The hull must still face east, so the turret alone has turned.
                Assert.InRange(Vector3.Angle(tank.transform.forward, toEnemy), 20f, 40f);
            }
        }
    }
}
