// Stand-in for Unity Transport's UnityTransport component (pre-1.0 Netcode namespace): keeps the connection and relay data it is given; sends nothing.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkTransport : MonoBehaviour
    {
    }

    public class UnityTransport : NetworkTransport
    {
        public enum ProtocolType
        {
            UnityTransport,
            RelayUnityTransport
        }

        [Serializable]
        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
            public string ServerListenAddress;
        }

        public ConnectionAddressData ConnectionData = new ConnectionAddressData { Address = "127.0.0.1", Port = 7777 };

        public ProtocolType Protocol { get; private set; } = ProtocolType.UnityTransport;

        // What SetRelayServerData was given (stand-in only: read back by tests and the host).
        public string RelayAddress { get; private set; }
        public ushort RelayPort { get; private set; }
        public byte[] RelayAllocationId { get; private set; }
        public byte[] RelayKey { get; private set; }
        public byte[] RelayConnectionData { get; private set; }
        public byte[] RelayHostConnectionData { get; private set; }
        public bool RelayIsSecure { get; private set; }

        /// <summary>Switches the transport to the relay protocol with this endpoint and allocation.</summary>
        public void SetRelayServerData(string ipv4Address, ushort port, byte[] allocationIdBytes, byte[] keyBytes,
            byte[] connectionDataBytes, byte[] hostConnectionDataBytes = null, bool isSecure = false)
        {
            RelayAddress = ipv4Address;
            RelayPort = port;
            RelayAllocationId = allocationIdBytes;
            RelayKey = keyBytes;
            RelayConnectionData = connectionDataBytes;
            RelayHostConnectionData = hostConnectionDataBytes;
            RelayIsSecure = isSecure;
            Protocol = ProtocolType.RelayUnityTransport;
        }
    }
}
