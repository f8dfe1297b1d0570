// Stand-in for the Unity Relay service (Relay.Instance): allocations and join codes kept in this process, served at this machine's address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Unity.Services.Core;
using Unity.Services.Relay.Models;

namespace Unity.Services.Relay
{
    public class RelayServiceException : RequestFailedException
    {
        public RelayServiceException(string message) : base(message)
        {
        }
    }

    public interface IRelayServiceSDK
    {
        Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null);
        Task<string> GetJoinCodeAsync(Guid allocationId);
        Task<JoinAllocation> JoinAllocationAsync(string joinCode);
        Task<List<Region>> ListRegionsAsync();
    }

    public static class Relay
    {
        public static IRelayServiceSDK Instance { get; } = new LocalRelay();

        /// <summary>
        /// Every allocation is served at RELAY_ADDRESS:RELAY_PORT (default 127.0.0.1:7777, this machine), whatever region is asked for.
        /// </summary>
        private class LocalRelay : IRelayServiceSDK
        {
            private readonly Dictionary<Guid, Allocation> _allocations = new Dictionary<Guid, Allocation>();
            private readonly Dictionary<string, Allocation> _byJoinCode = new Dictionary<string, Allocation>();

            public Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null)
            {
                // maxConnections and region are ignored, so every allocation gets the same server
                // and takes any number of joins, unlike Unity Relay, which places it in the asked
                // region and caps its connections.
                var allocation = NewAllocation<Allocation>(Server());
                _allocations[allocation.AllocationId] = allocation;
                return Task.FromResult(allocation);
            }

            /// <summary>One 6-character code per allocation; asking again gives the same code.</summary>
            public Task<string> GetJoinCodeAsync(Guid allocationId)
            {
                if (!_allocations.TryGetValue(allocationId, out var allocation))
                {
                    return Task.FromException<string>(new RelayServiceException($"Allocation {allocationId} not found"));
                }

                var code = _byJoinCode.FirstOrDefault(kv => kv.Value == allocation).Key ?? RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 6);
                _byJoinCode[code] = allocation;
                return Task.FromResult(code);
            }

            /// <summary>A new client allocation on the host's relay server, carrying the host's connection data.</summary>
            public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
            {
                if (joinCode == null || !_byJoinCode.TryGetValue(joinCode, out var host))
                {
                    return Task.FromException<JoinAllocation>(new RelayServiceException($"Join code {joinCode} not found"));
                }

                var allocation = NewAllocation<JoinAllocation>(host.RelayServer);
                allocation.HostConnectionData = host.ConnectionData;
                return Task.FromResult(allocation);
            }

            public Task<List<Region>> ListRegionsAsync()
            {
                // These are three empty regions with no id or description, unlike Unity Relay's
                // list of named regions.
                return Task.FromResult(new List<Region> { new Region(), new Region(), new Region() });
            }

            private static T NewAllocation<T>(RelayServer server) where T : Allocation, new()
            {
                var id = Guid.NewGuid();
                return new T
                {
                    AllocationId = id,
                    AllocationIdBytes = id.ToByteArray(),
                    RelayServer = server,
                    Key = RandomNumberGenerator.GetBytes(64),
                    ConnectionData = RandomNumberGenerator.GetBytes(16)
                };
            }

            private static RelayServer Server()
            {
                var address = Environment.GetEnvironmentVariable("RELAY_ADDRESS");
                var port = Environment.GetEnvironmentVariable("RELAY_PORT");
                return new RelayServer { IpV4 = string.IsNullOrEmpty(address) ? "127.0.0.1" : address, Port = int.TryParse(port, out var p) ? p : 7777 };
            }
        }
    }
}
