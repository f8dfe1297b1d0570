// Stand-in for Unity Netcode's NetworkObject: spawning on the single-process host (ownership, player objects, OnNetworkSpawn/OnNetworkDespawn).
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public class NotServerException : Exception
    {
        public NotServerException(string message) : base(message)
        {
        }
    }

    public class NotListeningException : Exception
    {
        public NotListeningException(string message) : base(message)
        {
        }
    }

    public class SpawnStateException : Exception
    {
        public SpawnStateException(string message) : base(message)
        {
        }
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public ulong OwnerClientId { get; internal set; }
        public bool IsSpawned { get; internal set; }
        public bool IsPlayerObject { get; internal set; }
        public bool IsOwner => NetworkManager != null && OwnerClientId == NetworkManager.LocalClientId;
        public bool IsLocalPlayer => IsPlayerObject && IsOwner;

        /// <summary>Server only: spawns with the server as owner.</summary>
        public void Spawn(bool destroyWithScene = false)
        {
            SpawnInternal(NetworkManager.ServerClientId, false, destroyWithScene);
        }

        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false)
        {
            SpawnInternal(clientId, true, destroyWithScene);
        }

        /// <summary>
        /// This stub has no public Despawn, which Netcode's NetworkObject offers; here an object is
        /// despawned only by Shutdown or by destroying it.
        /// </summary>
        internal void DespawnInternal()
        {
            IsSpawned = false;
            var manager = NetworkManager;
            if (manager != null)
            {
                manager.Unregister(this);
            }

            foreach (var behaviour in GetComponentsInChildren<NetworkBehaviour>(true))
            {
                try
                {
                    behaviour.OnNetworkDespawn();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private void SpawnInternal(ulong ownerClientId, bool playerObject, bool destroyWithScene)
        {
            var manager = NetworkManager;
            if (manager == null || !manager.IsListening)
            {
                throw new NotListeningException("Start the host before spawning");
            }

            if (!manager.IsServer)
            {
                throw new NotServerException("Spawning is for the server");
            }

            if (IsSpawned)
            {
                throw new SpawnStateException("Object is already spawned");
            }

            OwnerClientId = ownerClientId;
            IsPlayerObject = playerObject;
            IsSpawned = true;
            manager.Register(this);
            if (!destroyWithScene)
            {
                DontDestroyOnLoad(gameObject);
            }

            foreach (var behaviour in GetComponentsInChildren<NetworkBehaviour>(true))
            {
                try
                {
                    behaviour.OnNetworkSpawn();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private void OnDestroy()
        {
            if (IsSpawned)
            {
                DespawnInternal();
            }
        }
    }
}
