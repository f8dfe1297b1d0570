// Stand-in for Unity Netcode for GameObjects' NetworkManager: a single-process host (this process is the server and local client 0; no networking).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    [Serializable]
    public class NetworkConfig
    {
        public GameObject PlayerPrefab;
    }

    public class NetworkClient
    {
    }

    public enum SceneEventProgressStatus
    {
        Started,
        InvalidSceneName,
        ServerOnlyAction
    }

    /// <summary>Scene loads started by the server, carried out through the engine's scenes.</summary>
    public class NetworkSceneManager
    {
        private readonly NetworkManager _networkManager;

        internal NetworkSceneManager(NetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public SceneEventProgressStatus LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            if (!_networkManager.IsServer)
            {
                Debug.LogError("Only the server loads scenes for everyone");
                return SceneEventProgressStatus.ServerOnlyAction;
            }

            // This stub treats only an empty name as invalid, while Netcode also rejects a name
            // that is not found among the build's scenes.
            if (string.IsNullOrEmpty(sceneName))
            {
                return SceneEventProgressStatus.InvalidSceneName;
            }

            // Netcode loads the scene asynchronously, syncs it to clients and raises scene events;
            // this stub only calls the engine's LoadScene.
            SceneManager.LoadScene(sceneName, loadSceneMode);
            return SceneEventProgressStatus.Started;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        private static NetworkManager _singleton;

        /// <summary>Set by the first NetworkManager's Awake; reads null once that one is destroyed.</summary>
        public static NetworkManager Singleton => _singleton == null ? null : _singleton;

        public NetworkConfig NetworkConfig = new NetworkConfig();

        private readonly Dictionary<ulong, NetworkClient> _connectedClients = new Dictionary<ulong, NetworkClient>();
        private readonly List<NetworkObject> _spawnedObjects = new List<NetworkObject>();

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; private set; }
        public bool IsConnectedClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        public NetworkSceneManager SceneManager { get; private set; }

        /// <summary>Only the server knows every connected client.</summary>
        public IReadOnlyDictionary<ulong, NetworkClient> ConnectedClients => _connectedClients;

        private void Awake()
        {
            if (Singleton == null)
            {
                _singleton = this;
            }

            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (IsListening)
            {
                Shutdown();
            }

            if (ReferenceEquals(_singleton, this))
            {
                _singleton = null;
            }
        }

        /// <summary>Starts as server and local client 0 and spawns NetworkConfig.PlayerPrefab as client 0's player object.</summary>
        public bool StartHost()
        {
            if (IsListening)
            {
                Debug.LogWarning("Already started: shut down before starting the host");
                return false;
            }

            IsServer = true;
            IsClient = true;
            IsListening = true;
            IsConnectedClient = true;
            LocalClientId = ServerClientId;
            SceneManager = new NetworkSceneManager(this);
            _connectedClients[ServerClientId] = new NetworkClient();

            if (NetworkConfig.PlayerPrefab != null)
            {
                var player = Instantiate(NetworkConfig.PlayerPrefab).GetComponent<NetworkObject>();
                if (player == null)
                {
                    Debug.LogError("The player prefab has no NetworkObject");
                }
                else
                {
                    player.SpawnAsPlayerObject(ServerClientId);
                }
            }

            return true;
        }

        /// <summary>No remote host can be reached from here: the client starts listening and never connects.</summary>
        public bool StartClient()
        {
            if (IsListening)
            {
                Debug.LogWarning("Already started: shut down before starting a client");
                return false;
            }

            IsClient = true;
            IsListening = true;
            IsConnectedClient = false;
            SceneManager = new NetworkSceneManager(this);
            return true;
        }

        /// <summary>Despawns and destroys every spawned object, forgets the clients and clears the flags.</summary>
        public void Shutdown(bool discardMessageQueue = false)
        {
            foreach (var networkObject in _spawnedObjects.ToList())
            {
                if (networkObject != null)
                {
                    networkObject.DespawnInternal();
                    Destroy(networkObject.gameObject);
                }
            }

            _spawnedObjects.Clear();
            _connectedClients.Clear();
            IsServer = false;
            IsClient = false;
            IsListening = false;
            IsConnectedClient = false;
            LocalClientId = 0;
            SceneManager = null;
        }

        internal void Register(NetworkObject networkObject)
        {
            _spawnedObjects.Add(networkObject);
        }

        internal void Unregister(NetworkObject networkObject)
        {
            _spawnedObjects.Remove(networkObject);
        }
    }
}
