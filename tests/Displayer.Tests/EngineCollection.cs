using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace Displayer.Tests
{
    /// <summary>
    /// The engine stand-in holds one scene: tests that use it run one at a time.
    /// </summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
        /// <summary>
        /// The repository is the program's data folder wherever the tests are built.
        /// </summary>
        [ModuleInitializer]
        internal static void SetDataPath()
        {
            UnityEngine.Application.dataPath = Path.GetFullPath(Path.Combine(SourceFolder(), "..", ".."));
        }

        private static string SourceFolder([CallerFilePath] string path = "")
        {
            return Path.GetDirectoryName(path);
        }
    }
}
