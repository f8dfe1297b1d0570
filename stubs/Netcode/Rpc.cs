// Stand-in for Unity Netcode's RPC attributes and parameter structs; in this single-process host an RPC method just runs its body here.
using System;
using System.Collections.Generic;

namespace Unity.Netcode
{
    [AttributeUsage(AttributeTargets.Method)]
    public abstract class RpcAttribute : Attribute
    {
    }

    public class ServerRpcAttribute : RpcAttribute
    {
        /// <summary>Whether only the owner may call it (kept; every caller here is the local host).</summary>
        public bool RequireOwnership { get; set; } = true;
    }

    public class ClientRpcAttribute : RpcAttribute
    {
    }

    public struct ClientRpcSendParams
    {
        /// <summary>Clients to run on; null means all. Every client here is the local one.</summary>
        public IReadOnlyList<ulong> TargetClientIds;
    }

    public struct ClientRpcReceiveParams
    {
    }

    public struct ClientRpcParams
    {
        public ClientRpcSendParams Send;
        public ClientRpcReceiveParams Receive;
    }

    public struct ServerRpcSendParams
    {
    }

    public struct ServerRpcReceiveParams
    {
        public ulong SenderClientId;
    }

    public struct ServerRpcParams
    {
        public ServerRpcSendParams Send;
        public ServerRpcReceiveParams Receive;
    }
}
