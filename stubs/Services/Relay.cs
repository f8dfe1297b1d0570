// Stand-in for the Unity Relay service (Relay.Instance): allocations and join codes kept in this process, served at this machine's address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Relay.Models;

namespace Unity.Services.Relay
{
    public enum RelayExceptionReason
    {
        Unknown,
        InvalidRequest,
        Unauthorized,
        RegionNotFound,
        AllocationNotFound,
        JoinCodeNotFound
    }

    public class RelayServiceException : RequestFailedException
    {
        public RelayServiceException(RelayExceptionReason reason, string message, Exception innerException = null)
            : base((int)reason, message, innerException)
        {
            Reason = reason;
        }

        public RelayExceptionReason Reason { get; }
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
            private const string CodeAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            private static readonly string[] RegionIds =
            {
                "us-east1", "us-central1", "us-west1", "europe-west2", "europe-west4", "europe-north1",
                "asia-northeast1", "asia-southeast1", "australia-southeast1", "southamerica-east1"
            };

            private readonly Dictionary<Guid, Allocation> _allocations = new Dictionary<Guid, Allocation>();
            private readonly Dictionary<string, Allocation> _byJoinCode = new Dictionary<string, Allocation>();
            private readonly object _lock = new object();

            public Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null) => Run(() =>
            {
                RequireSignIn();
                if (maxConnections < 1 || maxConnections > 100)
                {
                    throw new RelayServiceException(RelayExceptionReason.InvalidRequest, "maxConnections must be between 1 and 100");
                }

                if (region != null && !RegionIds.Contains(region))
                {
                    throw new RelayServiceException(RelayExceptionReason.RegionNotFound, $"Unknown region {region}");
                }

                var id = Guid.NewGuid();
                var allocation = new Allocation(id, Server(), RandomNumberGenerator.GetBytes(64), RandomNumberGenerator.GetBytes(255),
                    id.ToByteArray(), region ?? RegionIds[0]);
                _allocations[id] = allocation;
                return allocation;
            });

            /// <summary>One 6-character code per allocation; asking again gives the same code.</summary>
            public Task<string> GetJoinCodeAsync(Guid allocationId) => Run(() =>
            {
                RequireSignIn();
                if (!_allocations.TryGetValue(allocationId, out var allocation))
                {
                    throw new RelayServiceException(RelayExceptionReason.AllocationNotFound, $"Allocation {allocationId} not found");
                }

                if (allocation.JoinCode == null)
                {
                    string code;
                    do
                    {
                        code = RandomNumberGenerator.GetString(CodeAlphabet, 6);
                    }
                    while (_byJoinCode.ContainsKey(code));

                    allocation.JoinCode = code;
                    _byJoinCode[code] = allocation;
                }

                return allocation.JoinCode;
            });

            /// <summary>A new client allocation on the host's relay server, carrying the host's connection data.</summary>
            public Task<JoinAllocation> JoinAllocationAsync(string joinCode) => Run(() =>
            {
                RequireSignIn();
                if (joinCode == null || !_byJoinCode.TryGetValue(joinCode.ToUpperInvariant(), out var host))
                {
                    throw new RelayServiceException(RelayExceptionReason.JoinCodeNotFound, $"Join code {joinCode} not found");
                }

                var id = Guid.NewGuid();
                return new JoinAllocation(id, host.RelayServer, RandomNumberGenerator.GetBytes(64), RandomNumberGenerator.GetBytes(255),
                    id.ToByteArray(), host.Region, host.ConnectionData);
            });

            public Task<List<Region>> ListRegionsAsync() => Run(() =>
            {
                RequireSignIn();
                return RegionIds.Select(r => new Region(r, $"{r} (served at {Server().IpV4}:{Server().Port})")).ToList();
            });

            private static RelayServer Server()
            {
                var address = Environment.GetEnvironmentVariable("RELAY_ADDRESS");
                var port = Environment.GetEnvironmentVariable("RELAY_PORT");
                return new RelayServer(string.IsNullOrEmpty(address) ? "127.0.0.1" : address,
                    int.TryParse(port, out var p) ? p : 7777);
            }

            private static void RequireSignIn()
            {
                if (!AuthenticationService.Instance.IsSignedIn)
                {
                    throw new RelayServiceException(RelayExceptionReason.Unauthorized, "The player is not signed in");
                }
            }

            private Task<T> Run<T>(Func<T> action)
            {
                try
                {
                    lock (_lock)
                    {
                        return Task.FromResult(action());
                    }
                }
                catch (Exception e)
                {
                    return Task.FromException<T>(e);
                }
            }
        }
    }
}
