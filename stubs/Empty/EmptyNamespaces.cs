// Stands in for namespaces that the game scripts import but never use (ProCamera2D, Mirror's Chat and
// MultipleScenes examples, Unity's root namespace); a namespace exists for `using` only if it holds a type.
namespace Com.LuisPedroFonseca.ProCamera2D { internal static class Placeholder { } }
namespace Mirror.Examples.Chat { internal static class Placeholder { } }
namespace Mirror.Examples.MultipleScenes { internal static class Placeholder { } }
namespace Unity { internal static class Placeholder { } }
