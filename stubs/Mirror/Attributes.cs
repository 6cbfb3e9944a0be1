// Stands in for Mirror networking (attributes, messages). In host mode everything runs in one
// process: these are plain markers, Commands and Rpcs are ordinary calls and SyncVars ordinary fields.
using System;

namespace Mirror;

public interface NetworkMessage { }
public class SyncVarAttribute : Attribute { }
public class CommandAttribute : Attribute { public bool requiresAuthority = true; }
public class ClientRpcAttribute : Attribute { public bool includeOwner = true; }
public class TargetRpcAttribute : Attribute { }
public class ServerAttribute : Attribute { }
public class ClientAttribute : Attribute { }
