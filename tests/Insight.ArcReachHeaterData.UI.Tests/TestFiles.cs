using System.Collections.Generic;
using System.IO;
using Insight.ArcReachHeaterData.UI.DTOs;
using Xunit;

// The program keeps its settings and start file in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Insight.ArcReachHeaterData.UI.Tests
{
    /// <summary>
    /// The data files of the tests: OneDevice.mlrdat (AR100001, TC01-TC02, signed for the
    /// replacement validation service), SecondDevice.mlrdat (AR100002) and Setup.mlrset.
    /// </summary>
    internal static class TestFiles
    {
        public static string Path(string name)
        {
            return System.IO.Path.Combine(System.AppContext.BaseDirectory, "Data", name);
        }

        /// <summary>
        /// Writes the text to a new file in the temporary folder and returns its path.
        /// </summary>
        public static string Write(string text, string extension = ".mlrdat")
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + extension);
            File.WriteAllText(path, text);
            return path;
        }

        public static List<UserFileListDTO> List(params string[] paths)
        {
            var files = new List<UserFileListDTO>();
            foreach (var path in paths)
            {
                files.Add(new UserFileListDTO { FileName = path });
            }
            return files;
        }
    }
}
