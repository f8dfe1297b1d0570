// Stand-in for the Unity Relay SDK's models (Allocation, JoinAllocation, Region, RelayServer).
using System;

namespace Unity.Services.Relay.Models
{
    public class RelayServer
    {
        public string IpV4 { get; set; }
        public int Port { get; set; }
    }

    public class Region
    {
    }

    public class Allocation
    {
        public Guid AllocationId { get; set; }
        public byte[] AllocationIdBytes { get; set; }
        public RelayServer RelayServer { get; set; }
        public byte[] Key { get; set; }
        public byte[] ConnectionData { get; set; }
    }

    /// <summary>A client's allocation on the host's relay server (a plain class beside Allocation in the real SDK).</summary>
    public class JoinAllocation : Allocation
    {
        public byte[] HostConnectionData { get; set; }
    }
}
