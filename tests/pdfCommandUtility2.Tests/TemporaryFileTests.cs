/*
 * Checks that the program deletes temporary files. The first test hands it a list of files to
 * remove after a delay. The second runs a real PDF job with TMPDIR pointing at a fresh folder and
 * expects that folder to empty out afterwards.
 */
using System.Diagnostics;
using Xunit;

namespace pdfCommandUtility2.Tests;

public class TemporaryFileTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets its own empty folder.
    /// </summary>
    private readonly string folder = Tool.NewFolder();

    [Fact]
    public void ListedFilesAreDeletedAfterTheDelay()
    {
        var files = new[] { Path.Combine(folder, "t1.tmp"), Path.Combine(folder, "t2.tmp") };
        Array.ForEach(files, file => File.WriteAllText(file, "x"));
        // The missing file sits between two real ones, so deletion has to carry on past an entry
        // that fails.
        File.WriteAllLines(Path.Combine(folder, "list.txt"), [files[0], Path.Combine(folder, "missing.tmp"), files[1]]);
        var stopwatch = Stopwatch.StartNew();

        // A delay that is not a number falls back to 1000 ms.
        var (exitCode, _) = Tool.Run(folder, "-removetemoraryfilenamelistfilename", "list.txt", "-removetemporaryfiledelay", "soon");

        Assert.Equal(0, exitCode);
        // The lower bound shows the fallback delay was waited out, and the upper bound catches a
        // hang.
        Assert.InRange(stopwatch.ElapsedMilliseconds, 1000, 10000);
        Assert.DoesNotContain(files, File.Exists);
    }

    [Fact]
    public void ARunLeavesNoTemporaryFilesBehind()
    {
        var temporaryFolder = Tool.NewFolder();
        Tool.MakePdf(Path.Combine(folder, "a.pdf"), "one", "two");

        var (exitCode, _) = Tool.RunProgram(Tool.Program, folder, temporaryFolder, "-pf", "a.pdf", "-pnf", "base.pdf", "-pnp", "2");

        Assert.Equal(0, exitCode);
        Assert.True(File.Exists(Path.Combine(folder, "base_2.pdf")));
        var stopwatch = Stopwatch.StartNew();
        // Cleanup may finish after the process exits, so the folder is polled for up to 5 seconds
        // before the test fails.
        while (Directory.EnumerateFileSystemEntries(temporaryFolder).Any() && stopwatch.ElapsedMilliseconds < 5000)
        {
            Thread.Sleep(100);
        }
        Assert.Empty(Directory.EnumerateFileSystemEntries(temporaryFolder));
    }
}
