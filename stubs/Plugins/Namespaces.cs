// Stand-in for the namespaces of plug-in libraries that the game's files import but use nothing from.
namespace P31RestKit { internal static class Namespace { } }
namespace Empress { internal static class Namespace { } }
namespace OpenObjectModel { internal static class Namespace { } }
namespace OpenObjectModel.TypeCoercion { internal static class Namespace { } }
