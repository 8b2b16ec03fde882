/*
 * Gives a NetworkManager on the same GameObject keyboard shortcuts while showGUI is on. With no
 * client, no server and no matchmaker active, S starts a server, H a host and C a client. X stops
 * the host while both server and client are active.
 */
using System.ComponentModel;
using UnityEngine;

namespace UnityEngine.Networking
{
    [AddComponentMenu("Network/NetworkManagerHUD2")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class NetworkManagerHUD2 : MonoBehaviour
    {
        public NetworkManager manager;

        [SerializeField]
        public int offsetX;

        [SerializeField]
        public int offsetY;

        [SerializeField]
        public bool showGUI = true;

        private bool showServer;

        void Awake()
        {
            // Any manager assigned in the inspector is replaced by the NetworkManager on this
            // GameObject.
            manager = GetComponent<NetworkManager>();
        }

        void Update()
        {
            if (!showGUI)
                return;

            if (!NetworkClient.active && !NetworkServer.active && manager.matchMaker == null)
            {
                if (Input.GetKeyDown(KeyCode.S))
                {
                    manager.StartServer();
                }
                if (Input.GetKeyDown(KeyCode.H))
                {
                    manager.StartHost();
                }
                if (Input.GetKeyDown(KeyCode.C))
                {
                    manager.StartClient();
                }
            }
            // A server and a client active together mean this instance is running as host.
            if (NetworkServer.active && NetworkClient.active)
            {
                if (Input.GetKeyDown(KeyCode.X))
                {
                    manager.StopHost();
                }
            }
        }
    }
}
