/*
 * Boots the game against the test server each harness starts and checks what the boot leaves in
 * the static managers. The first test waits for all four load flags, then checks the counts and
 * the social manager's setup. The second test points the game at an unreachable address before
 * booting, to show that a failed stats request still sets its loaded flag. Each test disposes its
 * harness at the end of its using block.
 */
using System.Linq;
using CharacterModule;
using PlayerUnitsModule;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootLoadsUnitStatsPlayerUnitsWeaponsAndTheFiveConfigs()
        {
            using (var game = new GameHarness())
            {
                // The four flags are set by separate requests that may finish in any order, so the
                // wait ends only when all of them are true, or fails after 30 seconds.
                GameHarness.Until(() => ConfigData.ConfigsLoaded() && CharacterManager.characterStatsLoaded
                    && PlayerUnitsManager.playerUnitsLoaded && WeaponModule.WeaponManager.weaponStatsLoaded, 30f, "the boot data");

                Assert.Equal(5, ConfigData._loadedConfigs);
                Assert.NotNull(ConfigData.GetGameConfig());
                Assert.NotNull(ConfigData.GetRankConfig());
                Assert.NotNull(ConfigData.GetCampaignConfig());
                Assert.NotNull(ConfigData.GetBotConfig());
                Assert.NotNull(ConfigData.GetChestConfig());
                Assert.NotEmpty(CharacterManager._characterStats);
                // A new player has six units; a deck position of zero or more puts a unit in the
                // battle deck, so three of the six start in it.
                Assert.Equal(6, PlayerUnitsManager._playerunits.Count);
                Assert.Equal(3, PlayerUnitsManager._playerunits.Count(u => u._battleDeckPosition >= 0));
                // A rank past the weapon data's last takes the closest entry below it, rank 3 at that level.
                Assert.Equal(15f, WeaponModule.WeaponManager.instance.GetWeaponStats("M1Garand", 4, 1).damage);

                // The social manager stands with the other managers, its Facebook listener added and the plug-in set up.
                Assert.NotNull(SocialManager.Instance.GetComponent<Prime31.FacebookEventListener>());
                Assert.True(Prime31.FacebookCombo.isInitialized);
                Assert.False(SocialManager.Instance.IsAuthenticated());
            }
        }

        [Fact]
        public void UnitStatsThatFailToLoadStillEndTheWaitForThem()
        {
            using (var game = new GameHarness(boot: false))
            {
                // Port 1 on the loopback address is unreachable, so every boot request fails; this
                // must be set after the harness is created, because the harness points the game at
                // its own server.
                NetworkRequestManager.SERVER_URL = "http://127.0.0.1:1";
                Program.Boot();
                GameHarness.Until(() => CharacterManager.characterStatsLoaded, 5f, "the unit stats to end");
                // The flag ends the wait, yet no stats were read, so the list the harness cleared
                // is still empty.
                Assert.Empty(CharacterManager._characterStats);
            }
        }
    }
}
