/// <summary>
/// Eight item part kinds; only Handle, Extension and HandGuard get Up slots.
/// </summary>
public enum ComponentType
{
    Hammer,
    MaceHead,
    HandGuard,
    Sword,
    Dagger,
    Axe,
    Handle,
    Extension
}
