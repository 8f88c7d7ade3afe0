/*
 * Checks the jobs that change a PDF's properties or pages and save it in place: adding, removing
 * and writing out custom properties, their place in the user data file, date conversion, page
 * removal and normalisation. Results are read back with Tool.Info and Tool.PageTexts, and the last
 * test runs a copy of the program without qpdf.exe, where -rp exits with 23.
 */
using Xunit;

namespace pdfCommandUtility2.Tests;

public class QpdfJobTests
{
    private readonly string folder = Tool.NewFolder();

    private string InFolder(string name) => Path.Combine(folder, name);

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CustomPropertiesAreAddedWithOrWithoutAnInfoDictionary(bool withInfo)
    {
        // withInfo decides whether a.pdf starts with an Info dictionary, and Producer is found
        // afterwards only when it did.
        Tool.MakePdf(InFolder("a.pdf"), withInfo, "Page one", "Page two");

        // -acp takes name and value pairs; the Japanese names and values come back unchanged and
        // both pages stay as they were.
        var (exitCode, _) = Tool.Run(folder, "-pf", "a.pdf", "-acp", "処理年月日", "2022/09/26", "担当者", "山田");

        Assert.Equal(0, exitCode);
        var info = Tool.Info(InFolder("a.pdf"));
        Assert.Equal("2022/09/26", info["処理年月日"]);
        Assert.Equal("山田", info["担当者"]);
        Assert.Equal(withInfo, info.ContainsKey("Producer"));
        Assert.Equal(["Page one", "Page two"], Tool.PageTexts(InFolder("a.pdf")));
    }

    [Fact]
    public void CustomPropertiesAreRemovedButDocumentPropertiesNeverChange()
    {
        Tool.MakePdf(InFolder("a.pdf"), "Page one");
        // Title is passed like a custom property here, yet the Info checked below holds no Title.
        Tool.Run(folder, "-pf", "a.pdf", "-acp", "処理年月日", "2022/09/26", "担当者", "山田", "Title", "new");

        // One named property is removed, the absent name 無い is passed over, and Producer, a
        // document property, stays.
        var (exitCode, _) = Tool.Run(folder, "-pf", "a.pdf", "-rcp", "担当者", "無い", "Producer");

        Assert.Equal(0, exitCode);
        Assert.Equal(new Dictionary<string, string> { ["Producer"] = "PdfPig", ["処理年月日"] = "2022/09/26" }, Tool.Info(InFolder("a.pdf")));
    }

    [Fact]
    public void CustomPropertiesAreWrittenAsNameTabValueInShiftJis()
    {
        Tool.MakePdf(InFolder("a.pdf"), "Page one");
        Tool.Run(folder, "-pf", "a.pdf", "-acp", "担当者", "山田");

        var (exitCode, _) = Tool.Run(folder, "-pf", "a.pdf", "-ocp", "props.txt");

        Assert.Equal(0, exitCode);
        // Each custom property is written as name, tab, value and a line feed, while Producer is
        // left out; -ocp with no file name exits with 21.
        Assert.Equal("担当者\t山田\n", File.ReadAllText(InFolder("props.txt"), Tool.ShiftJis));
        Assert.Equal(21, Tool.Run(folder, "-pf", "a.pdf", "-ocp").ExitCode);
    }

    [Fact]
    public void PdfDatesComeOutInJapanStandardTimeFromAnyZone()
    {
        Tool.MakePdf(InFolder("a.pdf"), "Page one");
        // All four values are one instant: 20:30 at -05'00' is 01:30 UTC the next day, and 10:30
        // at +09'00'; the value with no zone comes out the same as UTC, and the lines are written
        // in name order as yyyy/MM/dd HH:mm:ss.
        Tool.Run(folder, "-pf", "a.pdf", "-acp", "JST", "D:20220926103000+09'00'", "UTC", "D:20220926013000+00'00'",
            "EST", "D:20220925203000-05'00'", "NoZone", "D:20220926013000");

        Tool.Run(folder, "-pf", "a.pdf", "-ocp", "props.txt");

        Assert.Equal("EST\t2022/09/26 10:30:00\nJST\t2022/09/26 10:30:00\nNoZone\t2022/09/26 10:30:00\nUTC\t2022/09/26 10:30:00\n",
            File.ReadAllText(InFolder("props.txt")));
    }

    [Fact]
    public void UserDataFileHoldsThePropertiesBeforeThePages()
    {
        Tool.MakePdf(InFolder("a.pdf"), "Page one");
        Tool.Run(folder, "-pf", "a.pdf", "-acp", "担当者", "山田");

        // In the user data file DocumentProperty and CustomProperty sit between FileName and
        // PageCount.
        var (exitCode, _) = Tool.Run(folder, "-pf", "a.pdf", "-ouf", "user.txt", "-ocp", "x", "-tef", "x");

        Assert.Equal(0, exitCode);
        Assert.Equal("FileName\ta.pdf\nDocumentProperty\n\tProducer\tPdfPig\nCustomProperty\n\t担当者\t山田\nPageCount\t1\nPages\n\t1\n\t\tText\tPage[!Tab]one\n",
            File.ReadAllText(InFolder("user.txt"), Tool.ShiftJis));
    }

    /// <summary>
    /// -rp takes a page, a range or a range open to the end: 2 removes the middle page, 1-2 the
    /// first two and 2- everything from page 2.
    /// </summary>
    [Theory]
    [InlineData("2", new[] { "one", "three" })]
    [InlineData("1-2", new[] { "three" })]
    [InlineData("2-", new[] { "one" })]
    public void PagesAreRemovedAndThePdfSavedInPlace(string pages, string[] expected)
    {
        Tool.MakePdf(InFolder("a.pdf"), "one", "two", "three");

        var (exitCode, _) = Tool.Run(folder, "-pf", "a.pdf", "-rp", pages);

        Assert.Equal(0, exitCode);
        Assert.Equal(expected, Tool.PageTexts(InFolder("a.pdf")));
    }

    [Fact]
    public void APageToRemoveThatIsNoNumberExitsWith18()
    {
        Tool.MakePdf(InFolder("a.pdf"), "one");

        Assert.Equal(18, Tool.Run(folder, "-pf", "a.pdf", "-rp", "x").ExitCode);
    }

    [Fact]
    public void NormalisationRunsBeforeTheJob()
    {
        var original = File.ReadAllBytes(Tool.MakePdf(InFolder("a.pdf"), "one", "two"));

        var (exitCode, _) = Tool.Run(folder, "-pf", "a.pdf", "-nmlz", "-bpf", "bundle.pdf");

        // The missing bundle becomes a copy of the normalised PDF, not of the original.
        Assert.Equal(0, exitCode);
        Assert.NotEqual(original, File.ReadAllBytes(InFolder("bundle.pdf")));
        Assert.Equal(["one", "two"], Tool.PageTexts(InFolder("bundle.pdf")));
    }

    [Fact]
    public void WithoutQpdfBesideTheProgramTheJobsExitWith23()
    {
        var programFolder = InFolder("program");
        Directory.CreateDirectory(programFolder);
        // Every file of the built program except qpdf.exe is copied into program, so only qpdf is
        // absent when it runs.
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory).Where(file => Path.GetFileName(file) != "qpdf.exe"))
        {
            File.Copy(file, Path.Combine(programFolder, Path.GetFileName(file)));
        }
        Tool.MakePdf(InFolder("a.pdf"), "one", "two");

        var (exitCode, _) = Tool.RunProgram(Path.Combine(programFolder, "pdfCommandUtility2"), folder, null, "-pf", "a.pdf", "-rp", "1");

        Assert.Equal(23, exitCode);
    }
}
