// Stands in for Mirror networking (NetworkIdentity), host mode. The network state lives outside
// the component's fields, so Instantiate never copies a netId, owner or spawn flag.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Mirror
{
    public class NetworkIdentity : MonoBehaviour
    {
        sealed class State
        {
            public uint netId;
            public bool spawned;
            public bool hadAuthority;
            public NetworkConnectionToClient owner;
        }

        static readonly ConditionalWeakTable<NetworkIdentity, State> states = new ConditionalWeakTable<NetworkIdentity, State>();

        State state => states.GetValue(this, identity => new State());

        // Given on spawn, or on first access for objects never spawned.
        public uint netId => state.netId != 0 ? state.netId : (state.netId = NetworkServer.NextNetId());
        public NetworkConnectionToClient connectionToClient { get => state.owner; internal set => state.owner = value; }
        internal bool spawned { get => state.spawned; set => state.spawned = value; }
        public bool isLocalPlayer => NetworkClient.connection != null && NetworkClient.connection.identity == this;
        public bool hasAuthority => connectionToClient != null && connectionToClient == NetworkServer.localConnection;

        // Replaces any owner; an object never spawned counts as spawned from here on.
        public bool AssignClientAuthority(NetworkConnectionToClient conn)
        {
            if (conn == null)
            {
                Debug.LogError("AssignClientAuthority for " + gameObject.name + ": owner cannot be null");
                return false;
            }
            NetworkServer.SpawnIdentity(this);
            connectionToClient = conn;
            NotifyAuthority();
            return true;
        }

        public void RemoveClientAuthority()
        {
            if (connectionToClient != null && connectionToClient.identity == this)
            {
                Debug.LogError("RemoveClientAuthority cannot remove authority for a player object");
                return;
            }
            connectionToClient = null;
            NotifyAuthority();
        }

        // Fires OnStartAuthority/OnStopAuthority when the local connection gains/loses ownership.
        internal void NotifyAuthority()
        {
            bool has = hasAuthority;
            if (has == state.hadAuthority)
                return;
            state.hadAuthority = has;
            ForEachBehaviour(has ? (Action<NetworkBehaviour>)(b => b.OnStartAuthority()) : b => b.OnStopAuthority());
        }

        // Calls on the NetworkBehaviours of this object and its children that belong to it.
        internal void ForEachBehaviour(Action<NetworkBehaviour> call)
        {
            foreach (NetworkBehaviour behaviour in GetComponentsInChildren<NetworkBehaviour>(true))
                if (behaviour.netIdentity == this)
                    call(behaviour);
        }
    }
}
