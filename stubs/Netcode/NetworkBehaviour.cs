// Stand-in for Unity Netcode's NetworkBehaviour and NetworkBehaviourReference: ownership read from the object's NetworkObject.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        private NetworkObject _networkObject;

        public NetworkManager NetworkManager => NetworkManager.Singleton;

        /// <summary>The NetworkObject on this GameObject or the nearest parent.</summary>
        public NetworkObject NetworkObject
        {
            get
            {
                if (_networkObject == null)
                {
                    _networkObject = GetComponentInParent<NetworkObject>();
                }

                return _networkObject;
            }
        }

        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : NetworkManager.ServerClientId;

        public virtual void OnNetworkSpawn()
        {
        }

        public virtual void OnNetworkDespawn()
        {
        }
    }

    /// <summary>Points at a NetworkBehaviour; TryGet gives it back while it is alive.</summary>
    public struct NetworkBehaviourReference
    {
        private NetworkBehaviour _behaviour;

        public NetworkBehaviourReference(NetworkBehaviour networkBehaviour)
        {
            if (networkBehaviour == null)
            {
                throw new ArgumentNullException(nameof(networkBehaviour));
            }

            _behaviour = networkBehaviour;
        }

        public bool TryGet<T>(out T networkBehaviour, NetworkManager networkManager = null) where T : NetworkBehaviour
        {
            networkBehaviour = _behaviour != null ? _behaviour as T : null;
            return networkBehaviour != null;
        }
    }
}
