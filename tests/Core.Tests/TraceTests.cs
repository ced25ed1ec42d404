/*
 * Checks FensaVik trace files: which levels InitTraces keeps, and that method timings go to their
 * own file. It also covers a trace path in a folder that does not exist yet, a rerun without
 * append, and a timings file given as a bare name. Each test works in its own random temp folder.
 */
using System.IO;
using WeltaLio;
using Xunit;

public class TraceTests
{
    [Fact]
    public void KeepsMessagesAtOrBelowTheLevelAndTimesMethods()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, "t.txt"), timings = Path.Combine(dir, "m.txt");
        // The extra arguments turn on method timing and name the file that WriteMethodsInfos
        // writes to.
        FensaVik trace = FensaVik.InitTraces(file, "test", TRACELVL.COMMENT, false, true, timings);
        trace.TRACE_ENTER(TRACELVL.COMMENT, "Outer");
        trace.TRACE(TRACELVL.ERROR, "kept-error");
        trace.TRACE(TRACELVL.COMMENT, "kept-detail");
        // At COMMENT level, POLL is dropped while ERROR and COMMENT are kept.
        trace.TRACE(TRACELVL.POLL, "dropped-poll");
        trace.TRACE_EXIT(TRACELVL.COMMENT, "Outer");
        trace.WriteMethodsInfos();
        trace.CloseTraces();
        string text = File.ReadAllText(file);
        Assert.Contains("kept-error", text);
        Assert.Contains("kept-detail", text);
        Assert.DoesNotContain("dropped-poll", text);
        Assert.True(File.Exists(timings));
        Assert.NotEqual("", File.ReadAllText(timings).Trim());
    }

    [Fact]
    public void TraceFilesAreCreatedInNewFoldersTruncatedWithoutAppendAndTimingsGoBesideABareName()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        // A file in a folder not made yet: the folder is created.
        FensaVik.InitTraces(dir + @"\new\t.txt", "test", TRACELVL.ERROR, false).TRACE(TRACELVL.ERROR, "first");
        Assert.Contains("first", File.ReadAllText(Path.Combine(dir, "new", "t.txt")));
        // Below COMMENT the header is not written, yet append=false still starts the file anew.
        FensaVik.InitTraces(dir + @"\new\t.txt", "test", TRACELVL.ERROR, false).TRACE(TRACELVL.ERROR, "second");
        Assert.DoesNotContain("first", File.ReadAllText(Path.Combine(dir, "new", "t.txt")));
        // Method timings given as a bare file name go to the current folder.
        Directory.SetCurrentDirectory(dir);
        FensaVik timed = FensaVik.InitTraces("", "test", TRACELVL.NONE, false, true, "m.txt");
        timed.WriteMethodsInfos();
        Assert.True(File.Exists(Path.Combine(dir, "m.txt")));
    }
}
