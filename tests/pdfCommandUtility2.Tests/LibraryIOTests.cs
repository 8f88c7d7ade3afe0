/*
 * Calls the Library.IO helpers directly rather than through the program: Log appending, Folder
 * enumeration, cancelling and deletion, line counting and line-feed detection, reading by lines,
 * Copy, Move and Delete with their behaviours when the destination exists, and the Path helpers.
 * Each test works in its own folder from Tool.NewFolder and builds its inputs with Write.
 */
using System.Text;
using Library.IO;
using Xunit;
using IOFile = System.IO.File;
using LibraryFile = Library.IO.File;
using LibraryPath = Library.IO.Path;

namespace pdfCommandUtility2.Tests;

public class LibraryIOTests
{
    private readonly string folder = Tool.NewFolder();

    private string InFolder(string name) => System.IO.Path.Combine(folder, name);

    /// <summary>
    /// Creates the parent folders first, as sub/c.txt needs, writes the text as UTF-8 without a BOM
    /// and returns the full path.
    /// </summary>
    private string Write(string name, string text)
    {
        var path = InFolder(name);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        IOFile.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void LogAppendsToItsFileWithLineFeedsAndElapsedTimes()
    {
        // The old line stays and the new ones are appended: WriteLine formats like string.Format
        // and ends with a line feed, while ElapsedWriteLine puts two times between << and >> ahead
        // of the message and adds an empty line after it.
        var fileName = Write("log.txt", "old\n");

        var log = new Log(fileName, startStopWatch: true);
        log.WriteLine("a {0}", 1);
        log.ElapsedWriteLine("step {0}", 2);
        log.Dispose();

        Assert.Matches(@"^old\na 1\n<< \d\d:\d\d:\d\d\.\d+ \d\d:\d\d:\d\d\.\d+ >> step 2\n\n$", IOFile.ReadAllText(fileName));
    }

    [Fact]
    public void FilesAreEnumeratedByFolderPatternPathsAndSubFoldersUntilCancelled()
    {
        var a = Write("a.txt", "");
        var b = Write("b.log", "");
        var c = Write("sub/c.txt", "");

        // A bare folder gives only its own files, so sub/c.txt is left out; a wildcard path
        // matches in its folder, and a list of a pattern and a folder yields a.txt and then c.txt,
        // while AllDirectories takes all three.
        Assert.Equal([a, b], Folder.EnumerateFiles(folder).Order());
        Assert.Equal([a], Folder.GetFiles(InFolder("*.txt")));
        Assert.Equal([a, c], Folder.EnumerateFiles([InFolder("*.txt"), InFolder("sub")]));
        Assert.Equal([a, b, c], Folder.GetFiles(folder, "*", System.IO.SearchOption.AllDirectories).Order());

        // Setting Request inside the loop stops the enumeration before the next file, so one of
        // the three files is seen.
        var cancel = new Cancel();
        var seen = new List<string>();
        foreach (var fileName in Folder.EnumerateFiles(folder, System.IO.SearchOption.AllDirectories, cancel))
        {
            seen.Add(fileName);
            cancel.Request = true;
        }
        Assert.Single(seen);

        // Delete removes the folder together with its files and its sub folder.
        Folder.Delete(folder);
        Assert.False(Directory.Exists(folder));
    }

    [Fact]
    public void LinesAreCountedWithOrWithoutTheLastLineFeedOnSeveralThreads()
    {
        // A last line without a line feed still counts, a trailing line feed adds none and an
        // empty file has none; split over 3 threads with a buffer of 1, the 3000 lines are still
        // counted once each.
        Assert.Equal(3, LibraryFile.NumberOfLines(Write("a.txt", "a\nb\nc")));
        Assert.Equal(3, LibraryFile.NumberOfLines(Write("b.txt", "a\nb\nc\n")));
        Assert.Equal(0, LibraryFile.NumberOfLines(Write("c.txt", "")));
        Assert.Equal(3000, LibraryFile.NumberOfLines(Write("d.txt", string.Concat(Enumerable.Repeat("line\n", 3000))), threadCount: 3, bufferSize: 1));
    }

    /// <summary>
    /// The line end is found for CR LF, LF and CR, with or without a UTF-8 BOM, and in UTF-16,
    /// which Encoding.Unicode writes little-endian with a BOM.
    /// </summary>
    [Theory]
    [InlineData("a\r\nb\r\n", "utf-8", "\r\n")]
    [InlineData("a\nb\n", "utf-8", "\n")]
    [InlineData("a\rb\r", "utf-8", "\r")]
    [InlineData("a\r\nb\r\n", "utf-8-bom", "\r\n")]
    [InlineData("a\nb\n", "utf-16", "\n")]
    public void LineFeedCodeIsDetected(string text, string encoding, string expected)
    {
        var path = InFolder("t.txt");
        IOFile.WriteAllText(path, text, encoding switch { "utf-8" => new UTF8Encoding(false), "utf-8-bom" => new UTF8Encoding(true), _ => Encoding.Unicode });

        Assert.Equal(expected, LibraryFile.DetectLineFeedCode(path));
    }

    [Fact]
    public void ReadersAreIteratedLineByLine()
    {
        var path = Write("t.txt", "a\nb\n\nc");

        using (var reader = new StreamReader(path))
        {
            // Each line comes without its line feed, the empty line is kept and the last line is
            // given though no line feed follows; a StreamReader and a plain TextReader both work.
            Assert.Equal(["a", "b", "", "c"], LibraryFile.Iterate(reader));
        }
        Assert.Equal(["x", "y"], LibraryFile.Iterate((TextReader)new StringReader("x\ny")));
    }

    [Fact]
    public void CopyFollowsTheBehaviourWhenTheDestinationExists()
    {
        var source = Write("src.txt", "new");
        var destination = Write("dest.txt", "old");

        // A free name is kept, while onto an existing file the default numbers the copy, so
        // dest.txt gives dest (1).txt; DoNothing leaves the file alone yet still returns its name,
        // and behaviour and destination type may come as strings of any case, where error throws,
        // Overwrite replaces and folder puts the file under its own name in copies, which is
        // created.
        Assert.Equal(InFolder("other.txt"), LibraryFile.Copy(source, InFolder("other.txt")).DestinationFileName);
        Assert.Equal(InFolder("dest (1).txt"), LibraryFile.Copy(source, destination).DestinationFileName);
        Assert.Equal("new", IOFile.ReadAllText(InFolder("dest (1).txt")));
        Assert.Equal(destination, LibraryFile.Copy(source, destination, LibraryFile.BehaviorWhenFileExists.DoNothing).DestinationFileName);
        Assert.Equal("old", IOFile.ReadAllText(destination));
        Assert.Throws<Exception>(() => LibraryFile.Copy(source, destination, "error", "file"));
        LibraryFile.Copy(source, destination, "Overwrite", "");
        Assert.Equal("new", IOFile.ReadAllText(destination));
        Assert.Equal(InFolder("copies/src.txt"), LibraryFile.Copy(source, InFolder("copies"), "seqno", "folder").DestinationFileName);
        Assert.Equal("new", IOFile.ReadAllText(InFolder("copies/src.txt")));
        // The four top-level files are src.txt, dest.txt, other.txt and dest (1).txt.
        Assert.Equal(4, Directory.GetFiles(folder).Length);
    }

    [Fact]
    public void CopyAndMoveRefuseWhatTheyCannotDo()
    {
        // An empty source gives an empty destination name and does nothing; a missing source, the
        // unknown behaviour sometimes and the unknown method teleport each throw, and x.txt is
        // never made.
        Assert.Equal("", LibraryFile.Copy("", InFolder("x.txt")).DestinationFileName);
        Assert.Equal("", LibraryFile.Move("", InFolder("x.txt")).DestinationFileName);
        Assert.Throws<Exception>(() => LibraryFile.Copy(InFolder("missing.txt"), InFolder("x.txt")));
        Assert.Throws<Exception>(() => LibraryFile.Move(InFolder("missing.txt"), InFolder("x.txt")));
        Assert.Throws<Exception>(() => LibraryFile.Copy(Write("a.txt", ""), InFolder("x.txt"), "sometimes", "file"));
        Assert.Throws<Exception>(() => LibraryFile.Move(InFolder("a.txt"), InFolder("x.txt"), "", "", "teleport"));
        Assert.False(IOFile.Exists(InFolder("x.txt")));
    }

    [Fact]
    public void MoveByCopyAndDeleteOrByMoveFollowsTheBehaviourWhenTheDestinationExists()
    {
        var destination = Write("dest.txt", "old");

        // Empty strings take the defaults, numbering and a file destination, so a.txt moved by
        // copy and delete lands as dest (1).txt, and b.txt moved with overwrite replaces dest.txt.
        Assert.Equal(InFolder("dest (1).txt"), LibraryFile.Move(Write("a.txt", "a"), destination, "", "", "copydelete").DestinationFileName);
        Assert.Equal(destination, LibraryFile.Move(Write("b.txt", "b"), destination, "overwrite", "file", "move").DestinationFileName);
        Assert.Equal("b", IOFile.ReadAllText(destination));
        // Error throws on the existing destination and c.txt stays where it was, so the next move
        // can take it into moved, a folder that does not exist yet.
        Assert.Throws<Exception>(() => LibraryFile.Move(Write("c.txt", "c"), destination, LibraryFile.BehaviorWhenFileExists.Error));
        Assert.Equal(InFolder("moved/c.txt"), LibraryFile.Move(InFolder("c.txt"), InFolder("moved"), LibraryFile.BehaviorWhenFileExists.SeqNo, LibraryFile.DestinationType.Folder, LibraryFile.MoveMethod.Move).DestinationFileName);
        // Only the two dest files remain at the top, so both methods removed their sources.
        Assert.Equal(["dest (1).txt", "dest.txt"], Directory.GetFiles(folder).Select(System.IO.Path.GetFileName).Order());
    }

    [Fact]
    public void DeleteRemovesAFileAndPassesOverAMissingOne()
    {
        var path = Write("a.txt", "");

        // The second call finds no file and does not throw.
        LibraryFile.Delete(path);
        LibraryFile.Delete(path);

        Assert.False(IOFile.Exists(path));
    }

    [Fact]
    public void PathHelpersJoinAndSplitNames()
    {
        var separator = System.IO.Path.DirectorySeparatorChar;
        // Combine drops the slashes at the joins and skips empty parts, joining with the platform
        // separator, but keeps a leading slash on the first part.
        Assert.Equal($"a{separator}b{separator}c", LibraryPath.Combine("a/", "/b", "", "c"));
        Assert.Equal($"/a{separator}b", LibraryPath.Combine(new List<string> { "/a", "b" }));
        // Only the part after the last dot of the file name counts; a name whose only dot is its
        // first character, as .bashrc, has none, and a dot in a folder name is ignored.
        Assert.Equal(".gz", LibraryPath.GetExtension("dir/a.tar.gz"));
        Assert.Equal(".json", LibraryPath.GetExtension("dir/.config.json"));
        Assert.Equal("", LibraryPath.GetExtension("dir/.bashrc"));
        Assert.Equal("", LibraryPath.GetExtension("Makefile"));
        Assert.Equal("", LibraryPath.GetExtension("dir.d/Makefile"));
        // The folder and only the last extension are dropped, and .bashrc stays whole because it
        // has no extension.
        Assert.Equal("a.tar", LibraryPath.GetFileNameWithoutExtension("dir/a.tar.gz"));
        Assert.Equal(".bashrc", LibraryPath.GetFileNameWithoutExtension(".bashrc"));
        // A lower-case drive letter is raised and a path with no drive stays as it is.
        Assert.Equal(@"C:\x", LibraryPath.CapitalizeDriveLetter(@"c:\x"));
        Assert.Equal("/x", LibraryPath.CapitalizeDriveLetter("/x"));
    }
}
