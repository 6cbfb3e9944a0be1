// Stands in for Mirror networking (NetworkBehaviour), host mode: server and local client are this
// process, so isServer and isClient are true while the host runs.
using UnityEngine;

namespace Mirror
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public bool hasAuthority => netIdentity != null && netIdentity.hasAuthority;
        public uint netId => netIdentity != null ? netIdentity.netId : 0;
        public NetworkConnectionToClient connectionToClient => netIdentity != null ? netIdentity.connectionToClient : null;

        /// <summary>The NetworkIdentity on this object or the nearest parent.</summary>
        public NetworkIdentity netIdentity
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.GetComponent<NetworkIdentity>() != null)
                        return t.GetComponent<NetworkIdentity>();
                return null;
            }
        }

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }
    }
}
