// Stands in for Mirror networking (NetworkBehaviour), host mode: server and local client are this
// process, so isServer and isClient are true while the host runs.
using UnityEngine;

namespace Mirror;

public class NetworkBehaviour : MonoBehaviour
{
    public bool isServer => NetworkServer.active;
    public bool isClient => NetworkClient.active;
    public bool isLocalPlayer => netIdentity?.isLocalPlayer == true;
    public bool hasAuthority => netIdentity?.hasAuthority == true;
    public NetworkConnectionToClient connectionToClient => netIdentity?.connectionToClient;

    // The NetworkIdentity on this object or the nearest parent.
    public NetworkIdentity netIdentity => GetComponentInParent<NetworkIdentity>();

    public virtual void OnStartServer() { }
    public virtual void OnStartClient() { }
    public virtual void OnStopClient() { }
    public virtual void OnStartLocalPlayer() { }
    public virtual void OnStartAuthority() { }
    public virtual void OnStopAuthority() { }
}
