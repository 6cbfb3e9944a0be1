// Stands in for Mirror networking (NetworkIdentity), host mode. The network state is in private
// fields, which Instantiate does not copy: a clone gets no netId, owner or spawn flag.
using UnityEngine;

namespace Mirror;

public class NetworkIdentity : MonoBehaviour
{
    uint id;
    bool hadAuthority;
    internal bool spawned;

    // Given on spawn, or on first access for objects never spawned.
    public uint netId => id != 0 ? id : (id = ++NetworkServer.nextNetId);
    public NetworkConnectionToClient connectionToClient { get; internal set; }
    public bool isLocalPlayer => NetworkClient.localPlayer == this;
    public bool hasAuthority => connectionToClient != null && connectionToClient == NetworkServer.localConnection;

    // Replaces any owner; an object never spawned counts as spawned from here on.
    public bool AssignClientAuthority(NetworkConnectionToClient conn)
    {
        NetworkServer.SpawnIdentity(this);
        connectionToClient = conn;
        NotifyAuthority();
        return true;
    }

    public void RemoveClientAuthority()
    {
        connectionToClient = null;
        NotifyAuthority();
    }

    // Fires OnStartAuthority/OnStopAuthority when the local connection gains/loses ownership.
    internal void NotifyAuthority()
    {
        bool has = hasAuthority;
        if (has == hadAuthority)
            return;
        hadAuthority = has;
        ForEachBehaviour(b => { if (has) b.OnStartAuthority(); else b.OnStopAuthority(); });
    }

    // Calls on the NetworkBehaviours of this object and its children that belong to it.
    internal void ForEachBehaviour(System.Action<NetworkBehaviour> call)
    {
        foreach (NetworkBehaviour behaviour in GetComponentsInChildren<NetworkBehaviour>(true))
            if (behaviour.netIdentity == this)
                call(behaviour);
    }
}
