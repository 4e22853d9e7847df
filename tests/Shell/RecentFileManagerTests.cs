using System;
using System.IO;
using System.Linq;
using Elrivia.OptiToolsStudio;
using Xunit;

namespace Tests.Shell
{
    public class RecentFileManagerTests
    {
        // The newest file comes first, a file opened again moves to the top without a second entry,
        // only the last ten are kept, and the stored settings follow the list.
        [Fact]
        public void NewestFirstReopenedFileMovesUpListKeepsTenAndIsStored()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var paths = Enumerable.Range(0, 11).Select(i => Path.Combine(folder, i + ".plc")).ToList();

            paths.ForEach(RecentFileManager.AddOrPromotePlcFile);
            Assert.Equal(Enumerable.Reverse(paths.Skip(1)), RecentFileManager.RecentPlcFiles);

            RecentFileManager.AddOrPromotePlcFile(paths[5]);
            Assert.Equal(10, RecentFileManager.RecentPlcFiles.Count());
            Assert.Equal(new[] { paths[5], paths[10], paths[9] }, RecentFileManager.RecentPlcFiles.Take(3));
            Assert.Equal(RecentFileManager.RecentPlcFiles, Elrivia.OptiToolsStudio.Properties.Settings.Default.RecentPlcFiles.Cast<string>());
        }
    }
}
