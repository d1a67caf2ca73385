// Stand-in for TriLib 2 (TriLibCore): 003 only names these namespaces in usings, so each holds one empty type that makes it exist.
namespace TriLibCore
{
    public class AssetLoaderContext { }
}

namespace TriLibCore.Interfaces
{
    public interface IContextualizedError { }
}

namespace TriLibCore.General
{
    public class ContextualizedError { }
}

namespace TriLibCore.Utils
{
    public static class FileUtils { }
}

namespace TriLibCore.Examples
{
    public class AssetViewer { }
}
