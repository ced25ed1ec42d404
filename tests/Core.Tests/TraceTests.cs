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
        FensaVik trace = FensaVik.InitTraces(file, "test", TRACELVL.TRACE_DETAIL, false, true, timings);
        trace.TRACE_ENTER(TRACELVL.TRACE_DETAIL, "Outer");
        trace.TRACE(TRACELVL.ERROR, "kept-error");
        trace.TRACE(TRACELVL.Detailed, "kept-detail");
        trace.TRACE(TRACELVL.POLLING, "dropped-poll");
        trace.TRACE_EXIT(TRACELVL.TRACE_DETAIL, "Outer");
        trace.WriteMethodsInfos();
        trace.CloseTraces();
        string text = File.ReadAllText(file);
        Assert.Contains("kept-error", text);
        Assert.Contains("kept-detail", text);
        Assert.DoesNotContain("dropped-poll", text);
        Assert.True(File.Exists(timings));
        Assert.NotEqual("", File.ReadAllText(timings).Trim());
    }
}
