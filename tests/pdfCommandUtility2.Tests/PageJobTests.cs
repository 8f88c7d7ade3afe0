/*
 * Runs the program's page jobs on small PDFs from Tool.MakePdf and checks the results by their
 * page texts: drawing a PNG on a page with -ai, splitting with -pnf by page numbers, text matches
 * or pages per file, and bundling pages into another PDF with -bpf. The error cases check the exit
 * code, and for images also that a.pdf keeps its bytes.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace pdfCommandUtility2.Tests;

public class PageJobTests
{
    private readonly string folder = Tool.NewFolder();

    private string InFolder(string name) => Path.Combine(folder, name);

    private string MakePdf(string name, params string[] pages) => Tool.MakePdf(InFolder(name), pages);

    // Each "name:page text,page text" is a file holding those pages.
    private void AssertFiles(string[] expected)
    {
        // Pages are compared in order through Tool.PageTexts, so a file with a page too many or
        // too few fails.
        foreach (var (name, pages) in expected.Select(item => (item.Split(':')[0], item.Split(':')[1].Split(','))))
        {
            Assert.Equal(pages, Tool.PageTexts(InFolder(name)));
        }
    }

    // 40 x 20 pixels at 72 pixels per inch: 40 x 20 points.
    private void MakePng(string name)
    {
        using var image = new Image<Rgba32>(40, 20, Color.Red);
        image.Metadata.ResolutionUnits = SixLabors.ImageSharp.Metadata.PixelResolutionUnit.PixelsPerInch;
        image.Metadata.HorizontalResolution = image.Metadata.VerticalResolution = 72;
        image.SaveAsPng(InFolder(name));
    }

    [Fact]
    public void ImageIsDrawnOnThePageAndThePdfSavedInPlace()
    {
        MakePdf("a.pdf", "Page one", "Page two");
        MakePng("red.png");

        // -ai takes the PNG, the page, then x and y in millimetres; the image goes on page 2 and
        // a.pdf is written over itself.
        var (exitCode, _) = Tool.Run(folder, "-pf", "a.pdf", "-ai", "red.png", "2", "20", "30");

        Assert.Equal(0, exitCode);
        using var document = UglyToad.PdfPig.PdfDocument.Open(InFolder("a.pdf"));
        Assert.Equal(2, document.NumberOfPages);
        Assert.Empty(document.GetPage(1).GetImages());
        Assert.Equal("Page two", document.GetPage(2).Text);
        var bounds = Assert.Single(document.GetPage(2).GetImages()).BoundingBox;
        // x: 20 mm less the 9.3 points that text extraction adds; y: 30 mm from the top of an 842 point page.
        Assert.Equal(20 / 25.4 * 72 - 9.3, bounds.Left, 1);
        Assert.Equal(842 - 30 / 25.4 * 72, bounds.Top, 1);
        Assert.Equal(40, bounds.Width, 1);
        Assert.Equal(20, bounds.Height, 1);
    }

    /// <summary>
    /// 15 for a PNG that does not exist, 16 for page 0 and 17 for a coordinate that is no number;
    /// page 3 of a one-page PDF is passed over with 0, and in all four cases a.pdf keeps its bytes.
    /// </summary>
    [Theory]
    [InlineData(15, "none.png", "1", "0", "0")]
    [InlineData(16, "red.png", "0", "0", "0")]
    [InlineData(17, "red.png", "1", "x", "0")]
    [InlineData(0, "red.png", "3", "0", "0")]
    public void ImageErrorsExitWithTheirCodesAndAPageBeyondTheLastIsSkipped(int expected, params string[] image)
    {
        var original = File.ReadAllBytes(MakePdf("a.pdf", "Page one"));
        MakePng("red.png");

        Assert.Equal(expected, Tool.Run(folder, ["-pf", "a.pdf", "-ai", .. image]).ExitCode);
        Assert.Equal(original, File.ReadAllBytes(InFolder("a.pdf")));
    }

    [Fact]
    public void PagesAreSplitAtTheGivenPagesBesideTheBaseFile()
    {
        MakePdf("a.pdf", "one", "two", "three");
        Directory.CreateDirectory(InFolder("sub"));

        // Each -pnp page starts a part, so 1 and 3 give pages 1 to 2 and page 3, saved beside
        // sub/base.pdf with _ and the part's first page added to the name; page 0 exits with 10.
        var (exitCode, _) = Tool.Run(folder, "-pf", "a.pdf", "-pnf", "sub/base.pdf", "-pnp", "1", "3");

        Assert.Equal(0, exitCode);
        Assert.Equal(["one", "two"], Tool.PageTexts(InFolder("sub/base_1.pdf")));
        Assert.Equal(["three"], Tool.PageTexts(InFolder("sub/base_3.pdf")));
        Assert.Equal(10, Tool.Run(folder, "-pf", "a.pdf", "-pnf", "sub/base.pdf", "-pnp", "0").ExitCode);
    }

    /// <summary>
    /// A page whose text matches -pntm starts a new file, and $1 in the name takes capture 1;
    /// without -pncb every match starts one and a name met again gets _2, while -pncb 1 starts one
    /// only where capture 1 changes, so a1 and a2 share out_a.pdf.
    /// </summary>
    [Theory]
    [InlineData(new string[0], new[] { "out_a.pdf:No. a1", "out_a_2.pdf:No. a2", "out_b.pdf:No. b3", "out_c.pdf:No. c4" })]
    [InlineData(new[] { "-pncb", "1" }, new[] { "out_a.pdf:No. a1,No. a2", "out_b.pdf:No. b3", "out_c.pdf:No. c4" })]
    public void PagesAreSplitWhereTheTextMatchesOrItsCaptureChanges(string[] controlBreak, string[] expected)
    {
        MakePdf("a.pdf", "No. a1", "No. a2", "No. b3", "No. c4");

        var (exitCode, _) = Tool.Run(folder, ["-pf", "a.pdf", "-pnf", "out_$1.pdf", "-pntm", @"No\.\s(\w)(\d)", .. controlBreak]);

        Assert.Equal(0, exitCode);
        AssertFiles(expected);
    }

    /// <summary>
    /// 13 for a pattern that is no valid regular expression, 19 for -pncb 0 and 20 for -pnap 0.
    /// </summary>
    [Theory]
    [InlineData(13, "-pntm", "(")]
    [InlineData(19, "-pntm", "x", "-pncb", "0")]
    [InlineData(20, "-pnap", "0")]
    public void SplitErrorsExitWithTheirCodes(int expected, params string[] args)
    {
        MakePdf("a.pdf", "one");

        Assert.Equal(expected, Tool.Run(folder, ["-pf", "a.pdf", "-pnf", "base.pdf", .. args]).ExitCode);
    }

    /// <summary>
    /// -pnap alone gives each page its own file and -pnap 2 groups pages 1 to 2 and then 3, each
    /// file named by its first page.
    /// </summary>
    [Theory]
    [InlineData(new string[0], new[] { "base_1.pdf:one", "base_2.pdf:two", "base_3.pdf:three" })]
    [InlineData(new[] { "2" }, new[] { "base_1.pdf:one,two", "base_3.pdf:three" })]
    public void EveryPageOrEveryNPagesGoesToAFileOfItsOwn(string[] pagesPerFile, string[] expected)
    {
        MakePdf("a.pdf", "one", "two", "three");

        var (exitCode, _) = Tool.Run(folder, ["-pf", "a.pdf", "-pnf", "base.pdf", "-pnap", .. pagesPerFile]);

        Assert.Equal(0, exitCode);
        AssertFiles(expected);
        // Besides a.pdf the folder holds only the expected files.
        Assert.Equal(expected.Length + 1, Directory.GetFiles(folder).Length);
    }

    [Fact]
    public void ASplitIntoOneFileIsTheWholePdf()
    {
        var original = File.ReadAllBytes(MakePdf("a.pdf", "one", "two"));

        // One part starting at page 1 gives a file equal to a.pdf byte for byte.
        var (exitCode, _) = Tool.Run(folder, "-pf", "a.pdf", "-pnf", "base.pdf", "-pnp", "1");

        Assert.Equal(0, exitCode);
        Assert.Equal(original, File.ReadAllBytes(InFolder("base_1.pdf")));
    }

    /// <summary>
    /// a.pdf's pages go after the bundle's own page by default or with -bp tail, and before it with
    /// -bp head.
    /// </summary>
    [Theory]
    [InlineData(new string[0], new[] { "own", "one", "two" })]
    [InlineData(new[] { "-bp", "tail" }, new[] { "own", "one", "two" })]
    [InlineData(new[] { "-bp", "head" }, new[] { "one", "two", "own" })]
    public void PagesAreBundledAfterOrBeforeTheBundlesOwn(string[] position, string[] expected)
    {
        MakePdf("a.pdf", "one", "two");
        MakePdf("bundle.pdf", "own");

        var (exitCode, _) = Tool.Run(folder, ["-pf", "a.pdf", "-bpf", "bundle.pdf", .. position]);

        Assert.Equal(0, exitCode);
        Assert.Equal(expected, Tool.PageTexts(InFolder("bundle.pdf")));
    }

    [Fact]
    public void AMissingBundleBecomesACopyAndAnUnknownPositionExitsWith14()
    {
        var original = File.ReadAllBytes(MakePdf("a.pdf", "one"));

        // A bundle that does not exist, here in a folder not yet made, becomes a byte copy of
        // a.pdf; -bp middle is unknown and exits with 14.
        Assert.Equal(0, Tool.Run(folder, "-pf", "a.pdf", "-bpf", "new/bundle.pdf").ExitCode);
        Assert.Equal(original, File.ReadAllBytes(InFolder("new/bundle.pdf")));
        Assert.Equal(14, Tool.Run(folder, "-pf", "a.pdf", "-bpf", "new/bundle.pdf", "-bp", "middle").ExitCode);
    }
}
