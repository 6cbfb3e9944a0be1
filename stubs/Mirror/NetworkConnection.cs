// Stands in for Mirror networking (connections). The host's own client is connection 0
// (NetworkServer.localConnection); AddRemoteClient adds further ones that stand for remote players.
namespace Mirror;

public abstract class NetworkConnection
{
    public readonly int connectionId;
    protected NetworkConnection(int connectionId) => this.connectionId = connectionId;

    // This connection's player object.
    public NetworkIdentity identity { get; internal set; }
}

public class NetworkConnectionToClient : NetworkConnection
{
    public NetworkConnectionToClient(int connectionId) : base(connectionId) { }
}
