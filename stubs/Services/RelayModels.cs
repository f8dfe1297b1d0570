// Stand-in for the Unity Relay SDK's models (Allocation, JoinAllocation, Region, RelayServer).
using System;

namespace Unity.Services.Relay.Models
{
    public class RelayServer
    {
        public RelayServer(string ipV4, int port)
        {
            IpV4 = ipV4;
            Port = port;
        }

        public string IpV4 { get; }
        public int Port { get; }
    }

    public class Region
    {
        public Region(string id, string description)
        {
            Id = id;
            Description = description;
        }

        public string Id { get; }
        public string Description { get; }
    }

    public class Allocation
    {
        public Allocation(Guid allocationId, RelayServer relayServer, byte[] key, byte[] connectionData, byte[] allocationIdBytes,
            string region)
        {
            AllocationId = allocationId;
            RelayServer = relayServer;
            Key = key;
            ConnectionData = connectionData;
            AllocationIdBytes = allocationIdBytes;
            Region = region;
        }

        public Guid AllocationId { get; }
        public RelayServer RelayServer { get; }
        public byte[] Key { get; }
        public byte[] ConnectionData { get; }
        public byte[] AllocationIdBytes { get; }
        public string Region { get; }
        internal string JoinCode { get; set; }
    }

    public class JoinAllocation
    {
        public JoinAllocation(Guid allocationId, RelayServer relayServer, byte[] key, byte[] connectionData, byte[] allocationIdBytes,
            string region, byte[] hostConnectionData)
        {
            AllocationId = allocationId;
            RelayServer = relayServer;
            Key = key;
            ConnectionData = connectionData;
            AllocationIdBytes = allocationIdBytes;
            Region = region;
            HostConnectionData = hostConnectionData;
        }

        public Guid AllocationId { get; }
        public RelayServer RelayServer { get; }
        public byte[] Key { get; }
        public byte[] ConnectionData { get; }
        public byte[] AllocationIdBytes { get; }
        public string Region { get; }
        public byte[] HostConnectionData { get; }
    }
}
