using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using UnityEngine;
using Xunit;
using static Game.Tests.HostGame;

// The service stand-ins hand back completed tasks, so the other player's calls here read their results directly.
#pragma warning disable xUnit1031

namespace Game.Tests
{
    /// <summary>
    /// Matchmaking from the main menu (host and client side of a lobby), and the menu's host, join and play again.
    /// </summary>
    public class MatchmakingTests
    {
        private static IAuthenticationService Auth => AuthenticationService.Instance;

        private static UnityTransport Transport => NetworkManager.Singleton.GetComponent<UnityTransport>();

        /// <summary>
        /// A fresh main menu, signed out, with no lobbies.
        /// </summary>
        private static void StartSignedOut()
        {
            Start();
            UnityServices.InitializeAsync();
            Auth.SignOut();
            Lobbies.Instance.Clear();
        }

        /// <summary>
        /// Frames with short real sleeps (the window waits on game time and on real-time delays) until done, or fails.
        /// </summary>
        private static void Until(Func<bool> done, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), what + "; logged: " + string.Join(" | ", TestGame.Problems));
                Engine.Step(1f / 60);
                Thread.Sleep(2);
            }
        }

        [Fact]
        public void WithNoOpenLobbyTheWindowCreatesOneAndStartingEarlyHostsTheBattle()
        {
            StartSignedOut();
            Gesture("click Matchmaking");
            Until(() => Text("State") == "Players in lobby 1 / 8", "no lobby count");
            Assert.Equal("Start now", Text("StartNow/Label"));

            Gesture("click StartNow");
            Until(() => Showing.StartsWith("== screen: BattlefieldScene") && Showing.Split('\n').Count(l => l.Contains("  life ")) == 8,
                "no battle with eight players");
            Assert.True(NetworkManager.Singleton.IsHost);
            Assert.Equal(UnityTransport.ProtocolType.RelayUnityTransport, Transport.Protocol);

            // Another player finds the lobby with the host's join code, which leads to the host's relay allocation.
            Auth.SignOut();
            Auth.SignInAnonymouslyAsync().Wait();
            var lobby = Lobbies.Instance.QuickJoinLobbyAsync().Result;
            var joined = Relay.Instance.JoinAllocationAsync(lobby.Data["JoinCode"].Value).Result;
            Assert.Equal(Transport.RelayConnectionData, joined.HostConnectionData);
            Assert.Empty(TestGame.Problems);
        }

        [Fact]
        public void AnOpenLobbyIsJoinedAndItsHostsRelayUsed()
        {
            StartSignedOut();
            // Another player hosts: its relay allocation, and a lobby with one free seat that gets the join code.
            Auth.SignInAnonymouslyAsync().Wait();
            var allocation = Relay.Instance.CreateAllocationAsync(8).Result;
            var code = Relay.Instance.GetJoinCodeAsync(allocation.AllocationId).Result;
            Auth.SignOut();
            var lobby = Lobbies.Instance.AddLobbyAs("other-host", "standard lobby", 2);

            // Cancelling leaves the lobby and ends the wait; the window opened again joins anew.
            Gesture("click Matchmaking");
            Until(() => Text("State") == "Players in lobby 2 / 2", "lobby not joined");
            Gesture("click Cancel");
            Gesture("wait 1.5");
            Assert.Equal("Matchmaking cancelled", Text("State"));
            Assert.Single(Lobbies.Instance.GetLobbyAsync(lobby.Id).Result.Players);
            Gesture("click Matchmaking");
            Until(() => Text("State") == "Players in lobby 2 / 2", "lobby not joined again");

            var data = new Dictionary<string, DataObject> { ["JoinCode"] = new DataObject(DataObject.VisibilityOptions.Member, code) };
            Lobbies.Instance.UpdateLobbyAsync(lobby.Id, new UpdateLobbyOptions { Data = data }).Wait();
            Until(() => NetworkManager.Singleton.IsClient, "no client started");
            Assert.Null(Text("StartNow/Label"));
            Assert.Equal("Waiting for host", Text("State"));
            Assert.False(NetworkManager.Singleton.IsConnectedClient);
            Assert.Equal(allocation.ConnectionData, Transport.RelayHostConnectionData);
            var me = Lobbies.Instance.GetLobbyAsync(lobby.Id).Result.Players.Single(p => p.Id == Auth.PlayerId);
            Assert.Equal("true", me.Data["RelayJoined"].Value);
            Assert.Empty(TestGame.Problems);
        }

        [Fact]
        public void JoinStaysUnconnectedAndAHostsStartLoadsTheBattle()
        {
            Start();
            Assert.Contains("Start", Line("disabled: ").Substring(10).Split(", "));
            Gesture("click Join");
            Assert.Equal(("127.0.0.1", (ushort)7777), (Transport.ConnectionData.Address, Transport.ConnectionData.Port));
            Assert.True(NetworkManager.Singleton.IsClient);
            Gesture("wait 0.5");
            Assert.False(NetworkManager.Singleton.IsConnectedClient);
            Assert.Null(Text("ConnectionState"));

            Start();
            Gesture("click Host");
            Assert.DoesNotContain("Start", Line("disabled: ").Substring(10).Split(", "));
            Assert.Equal("Number of Players: 1", Text("PlayersTicker"));
            Assert.Equal("connected", Text("ConnectionState"));
            Gesture("click Start");
            Assert.StartsWith("== screen: BattlefieldScene", Showing);
            Assert.True(NetworkManager.Singleton.IsHost);
            Assert.Empty(TestGame.Problems);
        }
    }
}
