/*
 * Runs the command-line program once or more per test and checks exit codes, the printed help and
 * exit code list, the result file written by -z, text extraction by page, mode and area, the user
 * data file formats, the Kangxi setting and the debug log. Each test makes its input PDFs with
 * Tool, calls Tool.Run with the switches, then asserts on the exit code, the printed output or the
 * files written into its folder.
 */
using Xunit;

namespace pdfCommandUtility2.Tests;

public class CommandLineTests
{
    /// <summary>
    /// xUnit builds a new instance for every test case, so each case works in its own folder from
    /// Tool.NewFolder.
    /// </summary>
    private readonly string folder = Tool.NewFolder();

    /// <summary>
    /// Relative names such as out/result.txt are looked up in the test folder, and the program's
    /// text files are read as Shift JIS.
    /// </summary>
    private string Read(string name) => File.ReadAllText(Path.Combine(folder, name), Tool.ShiftJis);

    /// <summary>
    /// With no arguments or with -? the output holds the usage text, and -ec prints the exit code
    /// list, where code 27 stands on its own line above the text extraction timeout message; all
    /// three cases end with 0.
    /// </summary>
    [Theory]
    [InlineData("使い方")]
    [InlineData("使い方", "-?")]
    [InlineData("27\nテキスト抽出の処理でタイムアウトが発生しました。", "-ec")]
    public void HelpAndExitCodeListArePrinted(string expected, params string[] args)
    {
        var (exitCode, output) = Tool.Run(folder, args);

        Assert.Equal(0, exitCode);
        Assert.Contains(expected, output);
    }

    [Fact]
    public void ResultFileHoldsExitCodeThenMessageInShiftJis()
    {
        // The missing PDF gives code 4, and -z writes that code and then the message with the file
        // name, each ending in CR LF, creating the out folder on the way.
        var (exitCode, _) = Tool.Run(folder, "-pf", "無い.pdf", "-z", "out/result.txt");

        Assert.Equal(4, exitCode);
        Assert.Equal("4\r\n指定されたPDFファイルは存在しません。 無い.pdf\r\n", Read("out/result.txt"));
    }

    /// <summary>
    /// Codes by case: 1 for an unknown switch, 2 for -z with no value, 3 for -tef without -pf, 4
    /// for a PDF that does not exist; a.pdf exists every time, so cases 1 and 2 fail on their
    /// switches and not on the file.
    /// </summary>
    [Theory]
    [InlineData(1, "-pf", "a.pdf", "-unknown")]
    [InlineData(2, "-pf", "a.pdf", "-z")]
    [InlineData(3, "-tef", "t.txt")]
    [InlineData(4, "-pf", "missing.pdf")]
    public void ArgumentErrorsExitWithTheirCodes(int expected, params string[] args)
    {
        Tool.MakePdf(Path.Combine(folder, "a.pdf"), "Hello");

        Assert.Equal(expected, Tool.Run(folder, args).ExitCode);
    }

    [Fact]
    public void TextIsExtractedByPageAndModeIntoSeveralFiles()
    {
        Tool.MakePdf(Path.Combine(folder, "a.pdf"), "Hello page one\nSecond line", "Page two");

        // The -tef files, -tep pages and -tem modes pair up by position: t1.txt gets page 2 as
        // text and t2.txt gets page 1 with positions.
        var (exitCode, _) = Tool.Run(folder, "-pf", "a.pdf", "-tef", "t1.txt", "t2.txt", "-tep", "2", "1", "-tem", "text", "textposition");

        Assert.Equal(0, exitCode);
        // Text mode joins the page's words with tabs, line breaks included, and ends with one line
        // feed.
        Assert.Equal("Page\ttwo\n", Read("t1.txt"));
        var lines = Read("t2.txt").Split('\n', StringSplitOptions.RemoveEmptyEntries);
        // Position mode writes one line per word, five for the words of page one, each as x, y,
        // width, height and the word, tab-separated, with two decimals.
        Assert.Equal(5, lines.Length);
        Assert.Equal("28.68\t11.78\t9.64\t3.04\tHello", lines[0]);
        Assert.EndsWith("\tline", lines[4]);
    }

    [Fact]
    public void TextIsExtractedFromTheAreasOnly()
    {
        Tool.MakePdf(Path.Combine(folder, "a.pdf"), "Hello page one\nSecond line");

        // Each -tea and -teat value belongs to the file at the same place; with the area 30 0 100
        // 20, Hello, which starts at x 28.68, is left out, and the -teat value 40 12 3 leaves
        // a2.txt with page alone while the empty one leaves a1.txt with the whole area.
        var (exitCode, _) = Tool.Run(folder, "-pf", "a.pdf", "-tef", "a1.txt", "a2.txt", "-tep", "1", "1",
            "-tea", "30 0 100 20", "-teat", "", "40 12 3");

        Assert.Equal(0, exitCode);
        Assert.Equal("page\tone\tline\n", Read("a1.txt"));
        Assert.Equal("page\n", Read("a2.txt"));
    }

    /// <summary>
    /// The user data file is a tab-indented tree of FileName, PageCount and each page under Pages;
    /// tabs and line breaks inside a value come out as [!Tab] and [!CrLf] so every entry stays on
    /// one line, -uft xy groups the words under their x and then y, and -uft key numbers the words
    /// and lists Text, X, Y, Width and Height for each.
    /// </summary>
    [Theory]
    [InlineData(new[] { "-tef", "x" }, "FileName\ta.pdf\nPageCount\t2\nPages\n\t1\n\t\tText\tHello[!Tab]page\n\t2\n\t\tText\tPage[!Tab]two\n")]
    [InlineData(new[] { "-tef", "x", "-tep", "2", "-tem", "textposition" }, "FileName\ta.pdf\nPageCount\t2\nPages\n\t2\n\t\tText\t28.68[!Tab]11.78[!Tab]9.88[!Tab]3.04[!Tab]Page[!CrLf]39.74[!Tab]11.98[!Tab]6.59[!Tab]2.83[!Tab]two[!CrLf]\n")]
    [InlineData(new[] { "-tef", "x", "-tep", "2", "-uft", "xy" }, "FileName\ta.pdf\nPageCount\t2\nPages\n\t2\n\t\t28.68\n\t\t\t11.78\tPage\n\t\t39.74\n\t\t\t11.98\ttwo\n")]
    [InlineData(new[] { "-tef", "x", "-tep", "2", "-uft", "key" }, "FileName\ta.pdf\nPageCount\t2\nPages\n\t2\n\t\t1\n\t\t\tText\tPage\n\t\t\tX\t28.68\n\t\t\tY\t11.78\n\t\t\tWidth\t9.88\n\t\t\tHeight\t3.04\n\t\t2\n\t\t\tText\ttwo\n\t\t\tX\t39.74\n\t\t\tY\t11.98\n\t\t\tWidth\t6.59\n\t\t\tHeight\t2.83\n")]
    public void UserDataFileHoldsThePagesInTheFormatAsked(string[] args, string expected)
    {
        Tool.MakePdf(Path.Combine(folder, "a.pdf"), "Hello page", "Page two");

        var (exitCode, _) = Tool.Run(folder, ["-pf", "a.pdf", "-ouf", "user.txt", .. args]);

        Assert.Equal(0, exitCode);
        Assert.Equal(expected, Read("user.txt"));
    }

    /// <summary>
    /// By default the text reads 一; with -kangxitocjk off the unconverted character comes out as ?
    /// in the Shift JIS file.
    /// </summary>
    [Theory]
    [InlineData("一\n")]
    [InlineData("?\n", "-kangxitocjk", "off")]
    public void KangxiRadicalsBecomeCjkIdeographsUnlessOff(string expected, params string[] args)
    {
        Tool.MakeKangxiPdf(Path.Combine(folder, "k.pdf"));

        var (exitCode, _) = Tool.Run(folder, ["-pf", "k.pdf", "-tef", "k.txt", .. args]);

        Assert.Equal(0, exitCode);
        Assert.Equal(expected, Read("k.txt"));
    }

    [Fact]
    public void DebugPrintsItsLogAndEndsWithZero()
    {
        Tool.MakePdf(Path.Combine(folder, "a.pdf"), "Hello");

        // The debug log shows a setting name with its value on the next line and the extracted
        // text after a colon, and the run still ends with 0.
        var (exitCode, output) = Tool.Run(folder, "-pf", "a.pdf", "-tef", "t.txt", "-debug");

        Assert.Equal(0, exitCode);
        Assert.Contains("textExtractionFileNames\nt.txt", output);
        Assert.Contains(": Hello", output);
    }
}
