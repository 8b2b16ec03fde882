using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// One game per test: a clean engine, a fresh server stand-in on a free port (so a new player),
    /// the game pointed at it and, when asked, the boot views put into the scene as the start does.
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        public readonly GameServer.Server Server;

        public GameHarness(bool boot = true)
        {
            EngineLoop.Reset();
            ConfigData._requestedConfigs = 0;
            ConfigData._loadedConfigs = 0;
            CharacterModule.CharacterManager.characterStatsLoaded = false;
            CharacterModule.CharacterManager._characterStats.Clear();
            PlayerUnitsModule.PlayerUnitsManager.playerUnitsLoaded = false;
            PlayerUnitsModule.PlayerUnitsManager._playerunits.Clear();
            WeaponModule.WeaponManager.weaponStatsLoaded = false;
            GUIManager.CurrentPanel = GUIManager.Panel.MainMenu;
            Server = GameServer.Server.Start(0);
            NetworkRequestManager.SERVER_URL = Server.Url;
            if (boot)
                Program.Boot();
        }

        /// <summary>
        /// What a play scene would hold (scenes are not written): the players' cameras, the ground
        /// and the markers that MatchManager turns into capture points (two supply points and the
        /// victory point at the centre).
        /// </summary>
        public static void CreatePlayScene()
        {
            foreach (string name in new[] { "Main Camera (Player01)", "Main Camera (Player02)" })
            {
                var camera = new GameObject(name, typeof(Camera));
                camera.tag = "MainCamera";
                camera.transform.position = new Vector3(0, 40, -40);
                camera.transform.rotation = Quaternion.Euler(45, 0, 0);
            }
            var ground = new GameObject("Ground", typeof(BoxCollider));
            ground.layer = LayerMask.NameToLayer("Ground");
            ground.GetComponent<BoxCollider>().size = new Vector3(200, 1, 200);
            ground.transform.position = new Vector3(0, -0.5f, 0);
            new GameObject("ManPower1").transform.position = new Vector3(-25, 0, 10);
            new GameObject("ManPower2").transform.position = new Vector3(25, 0, -10);
            new GameObject("VictoryPoint").transform.position = Vector3.zero;
        }

        /// <summary>Runs frames until the condition holds; fails the test if it never does.</summary>
        public static void Until(Func<bool> condition, float maxSeconds = 30f, string what = null)
        {
            Assert.True(EngineLoop.RunUntil(condition, maxSeconds), "timed out waiting for " + (what ?? "the condition"));
        }

        /// <summary>Boots and waits until the profile is loaded.</summary>
        public void UntilProfileLoaded()
        {
            Until(() => ProfileManager.Instance != null && ProfileManager.Instance.Loaded, 30f, "the profile");
        }

        /// <summary>The player's record as the server keeps it, asked the way the game asks.</summary>
        public JsonNode ServerGet(string route, string device = null)
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, Server.Url + route);
                request.Headers.Add("x-dev", device ?? SystemInfo.deviceUniqueIdentifier);
                return JsonNode.Parse(client.Send(request).Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Sets fields of the player's record (or another device's) on the server the way the game
        /// saves it, e.g. before Program.Boot(): "\"tutorial_completed\":true,\"xp\":700".
        /// </summary>
        public void ServerUpdatePlayer(string bundleFields, string device = null)
        {
            string pid = (string)ServerGet("/player", device)["playerId"];
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, Server.Url + "/player/update/" + pid);
                request.Headers.Add("x-dev", device ?? SystemInfo.deviceUniqueIdentifier);
                request.Content = new StringContent("{\"bundle\":{" + bundleFields + "}}", System.Text.Encoding.UTF8, "application/json");
                Assert.True(client.Send(request).IsSuccessStatusCode, "the player update");
            }
        }

        public static T Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Server.Dispose();
        }
    }
}
