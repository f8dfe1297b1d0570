// Stand-in for Unity Transport's UnityTransport component (pre-1.0 Netcode namespace): keeps the connection and relay data it is given; sends nothing.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public class UnityTransport : MonoBehaviour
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
        }

        public ConnectionAddressData ConnectionData = new ConnectionAddressData { Address = "127.0.0.1", Port = 7777 };

        public ProtocolType Protocol { get; private set; } = ProtocolType.UnityTransport;

        // The tests compare these with the relay allocations.
        public byte[] RelayConnectionData { get; private set; }
        public byte[] RelayHostConnectionData { get; private set; }

        /// <summary>Switches the transport to the relay protocol with this allocation's connection data.</summary>
        public void SetRelayServerData(string ipv4Address, ushort port, byte[] allocationIdBytes, byte[] keyBytes,
            byte[] connectionDataBytes, byte[] hostConnectionDataBytes = null)
        {
            RelayConnectionData = connectionDataBytes;
            RelayHostConnectionData = hostConnectionDataBytes;
            Protocol = ProtocolType.RelayUnityTransport;
        }
    }
}
