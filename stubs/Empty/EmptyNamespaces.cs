// Stands in for namespaces that the game scripts import but never use: the ProCamera2D asset,
// Mirror's Chat and MultipleScenes examples and Unity's root namespace. A namespace exists for
// `using` only if it holds a type, so each gets one internal placeholder.
namespace Com.LuisPedroFonseca.ProCamera2D
{
    internal static class ProCamera2DPlaceholder
    {
    }
}

namespace Mirror.Examples.Chat
{
    internal static class ChatPlaceholder
    {
    }
}

namespace Mirror.Examples.MultipleScenes
{
    internal static class MultipleScenesPlaceholder
    {
    }
}

namespace Unity
{
    internal static class UnityPlaceholder
    {
    }
}
