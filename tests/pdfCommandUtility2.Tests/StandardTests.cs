/*
 * Calls the Library.Standard helpers directly: argument parsing with and without a switch
 * specification, splitting command strings, ranges and Iterate, Retry, file name patterns, the
 * file lock and the scope that sets the console encoding.
 */
using Library;
using Xunit;

namespace pdfCommandUtility2.Tests;

public class StandardTests
{
    [Fact]
    public void ParseArgsTakesFixedAndAnyCountsAndReportsUnknownSwitches()
    {
        // Each switch maps to its count of values, int.MaxValue meaning any count; names match
        // without regard to case, as -PF shows, and single quotes around a value are removed.
        var spec = new Dictionary<string, int> { ["pf"] = 1, ["tef"] = int.MaxValue, ["ec"] = 0 };
        var excluded = new List<string> { "stale" };

        // Values that no switch takes, and the unknown -zz, go under the empty key, and zz is also
        // reported without its dash.
        var switches = Standard.ParseArgs(["free", "-PF", "a.pdf", "b", "-ec", "-zz", "-tef", "x", "'y'", "-qq"], spec, excluded);

        Assert.Equal(["free", "b", "-zz"], switches[""]);
        Assert.Equal(["a.pdf"], switches["pf"]);
        Assert.Empty(switches["ec"]);
        // After a switch of any count an unknown switch is a value, unless asked to report it.
        Assert.Equal(["x", "y", "-qq"], switches["tef"]);
        // Each call clears excluded before reporting, so stale is gone after the first call and zz
        // after the second.
        Assert.Equal(["zz"], excluded);
        Standard.ParseArgs(["-tef", "x", "-qq"], spec, excluded, detectInvalidSwitchesForVarargs: true);
        Assert.Equal(["qq"], excluded);
    }

    [Fact]
    public void ParseArgsWithoutSpecificationTakesAnySwitchUntilDoubleDash()
    {
        // Without a specification each switch takes the values up to the next one and its name is
        // lower-cased; after -- everything goes under the empty key as written, quotes included.
        var switches = Standard.ParseArgs(["a", "-X", "1", "'2'", "--", "-y", "'3'"]);

        Assert.Equal(["a", "-y", "'3'"], switches[""]);
        Assert.Equal(["1", "2"], switches["x"]);
        Assert.Equal(2, switches.Count);
    }

    [Fact]
    public void CommandStringsAreSplitAtWhiteSpaceOutsideQuotes()
    {
        // Double quotes keep spaces together, a doubled quote inside them gives one quote, a tab
        // separates like a space and "" gives an empty string.
        Assert.Equal(["a", "b c", "d\"e", "f", "", "g"], Standard.SplitCommandString("  a \"b c\"  \"d\"\"e\"\t f  \"\"  g "));
        // Only the program is split off, without its quotes, and the rest is kept as written,
        // inner spaces and quotes included, trimmed at both ends; with no parameters a single item
        // comes back.
        Assert.Equal([@"C:\Program Files\a.exe", "-x  \"y z\""], Standard.SplitExecuteFileNameAndParametersInCommandString("  \"C:\\Program Files\\a.exe\"  -x  \"y z\" "));
        Assert.Equal(["run.exe", "-x"], Standard.SplitExecuteFileNameAndParametersInCommandString("run.exe\t-x"));
        Assert.Equal(["run.exe"], Standard.SplitExecuteFileNameAndParametersInCommandString("run.exe"));
    }

    [Fact]
    public void RangesStepUpAndDownAndIterateStopsAtTheSentinel()
    {
        // Range stops before the end and counts down when the start is above the end, while a step
        // against the direction gives nothing and step 0 throws once enumerated; ReversedRange
        // yields the same values from the far end, so 10 to 0 by -3, which is 10, 7, 4, 1, comes
        // out as 1, 4, 7, 10.
        Assert.Equal([0, 3, 6, 9], Standard.Range(0, 10, 3));
        Assert.Equal([3, 2, 1], Standard.Range(3, 0));
        Assert.Empty(Standard.Range(0, 5, -1));
        Assert.Equal([9, 6, 3, 0], Standard.ReversedRange(0, 10, 3));
        Assert.Equal([1, 4, 7, 10], Standard.ReversedRange(10, 0, -3));
        Assert.Equal([4, 3, 2, 1, 0], Standard.ReversedRange(5));
        Assert.Throws<Exception>(() => Standard.Range(0, 5, 0).ToList());

        // The first form stops at the value that meets the test, 0, which is dequeued but not
        // returned; the second checks its condition before each call, so it takes 3 and stops on
        // the empty queue.
        var queue = new Queue<int>([1, 2, 0, 3]);
        Assert.Equal([1, 2], Standard.Iterate(queue.Dequeue, value => value == 0));
        Assert.Equal([3], Standard.Iterate(() => queue.Count == 0, queue.Dequeue));
    }

    [Fact]
    public void RetryTriesUntilSuccessCancelOrTimeout()
    {
        var calls = 0;
        // Retry calls until the function gives true, here on the third call; the cancel check ends
        // it after two calls with false, and with 300 and 50 it gives up with false after 250 to
        // 3000 ms.
        Assert.True(Standard.Retry(() => ++calls == 3, 5000, 10));
        Assert.Equal(3, calls);

        calls = 0;
        Assert.False(Standard.Retry(() => { calls++; return false; }, () => calls == 2, 5000, 10));
        Assert.Equal(2, calls);

        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        Assert.False(Standard.Retry(() => false, 300, 50));
        Assert.InRange(stopwatch.ElapsedMilliseconds, 250, 3000);
    }

    [Fact]
    public void FileNamePatternsMatchCaseInsensitivelyAcrossFolders()
    {
        // A pattern may start anywhere in the path but must reach the name's end, case aside; ? is
        // one character and ** needs at least one folder, so src/b.cs and bb.cs fail.
        var match = new Standard.MatchFileName(["*.txt", "src/**/?.cs"]);

        Assert.True(match.IsMatch("dir/A.TXT"));
        Assert.False(match.IsMatch("a.txt.bak"));
        Assert.True(match.IsMatch("work/src/x/y/b.cs"));
        Assert.False(match.IsMatch("src/x/bb.cs"));
        Assert.False(match.IsMatch("src/b.cs"));
        // With no patterns IsMatch is false and IsMatchOrNotSpecifiedPattern true, while with
        // patterns the latter follows IsMatch.
        Assert.True(new Standard.MatchFileName().IsMatchOrNotSpecifiedPattern("anything"));
        Assert.False(new Standard.MatchFileName().IsMatch("anything"));
        Assert.False(match.IsMatchOrNotSpecifiedPattern("a.log"));
    }

    [Fact]
    public async Task ASecondLockWaitsForTheFirstAndTheLockFileGoes()
    {
        // The lock file sits in a sub folder not made yet; a second Lock blocks for at least 500
        // ms until the first is disposed, then gets the lock within 5 s, and disposing it deletes
        // the file.
        var lockFile = Path.Combine(Tool.NewFolder(), "sub", ".lock");
        var first = new Standard.Lock(lockFile);

        var second = Task.Run(() => new Standard.Lock(lockFile));
        await Task.Delay(500);
        Assert.False(second.IsCompleted);
        first.Dispose();

        Assert.Same(second, await Task.WhenAny(second, Task.Delay(5000)));
        (await second).Dispose();
        Assert.False(File.Exists(lockFile));
    }

    [Fact]
    public void RedirectedOutputTakesTheEncodingAskedForWhileItLives()
    {
        // Under the test runner standard output is redirected; inside the using scope Console.Out
        // writes Shift JIS, code page 932, and on Dispose the writer from before comes back.
        Assert.True(Console.IsOutputRedirected);
        var before = Console.Out;

        using (new Standard.ManageStandardInputOutputEncoding(stdoutEncoding: Tool.ShiftJis))
        {
            Assert.Equal(932, Console.Out.Encoding.CodePage);
        }

        Assert.Same(before, Console.Out);
    }
}
