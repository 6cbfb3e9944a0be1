// Stands in for Mirror networking (attributes, messages). In host mode everything runs in one
// process: these are plain markers, Commands and Rpcs are ordinary calls and SyncVars ordinary
// fields (hooks are not called).
using System;

namespace Mirror
{
    public interface NetworkMessage { }

    public class SyncVarAttribute : Attribute { public string hook; }

    public class CommandAttribute : Attribute { public int channel; public bool requiresAuthority = true; }

    public class ClientRpcAttribute : Attribute { public int channel; public bool includeOwner = true; }

    public class TargetRpcAttribute : Attribute { public int channel; }

    public class ServerAttribute : Attribute { }

    public class ClientAttribute : Attribute { }
}
