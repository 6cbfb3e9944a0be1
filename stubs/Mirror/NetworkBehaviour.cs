// Stands in for Mirror networking (NetworkBehaviour), host mode: server and local client are this
// process, so isServer and isClient are true while the host runs.
using UnityEngine;

namespace Mirror;

public class NetworkBehaviour : MonoBehaviour
{
    public bool isServer => NetworkServer.active;
    public bool isClient => NetworkClient.active;
    public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
    public bool hasAuthority => netIdentity != null && netIdentity.hasAuthority;
    public NetworkConnectionToClient connectionToClient => netIdentity != null ? netIdentity.connectionToClient : null;

    // The NetworkIdentity on this object or the nearest parent.
    public NetworkIdentity netIdentity => GetComponentInParent<NetworkIdentity>();

    public virtual void OnStartServer() { }
    public virtual void OnStartClient() { }
    public virtual void OnStopClient() { }
    public virtual void OnStartLocalPlayer() { }
    public virtual void OnStartAuthority() { }
    public virtual void OnStopAuthority() { }
}
