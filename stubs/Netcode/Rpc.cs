// Stand-in for Unity Netcode's RPC attributes and client RPC parameters; in this single-process host an RPC method just runs its body here.
using System;
using System.Collections.Generic;

namespace Unity.Netcode
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    public struct ClientRpcSendParams
    {
        /// <summary>Clients to run on; null means all. Every client here is the local one.</summary>
        public IReadOnlyList<ulong> TargetClientIds;
    }

    public struct ClientRpcParams
    {
        public ClientRpcSendParams Send;
    }
}
