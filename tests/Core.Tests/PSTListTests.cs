/*
 * Checks that PSTList removes a PST by reference, and that MAPIProfileList.Count returns to its
 * starting value whether a list is disposed or only finalized.
 */
using System;
using PSTStationCore;
using WeltaLio;
using Xunit;

public class PSTListTests
{
    static readonly FensaVik trace = FensaVik.InitTraces("", "test", TRACELVL.NONE, false);

    [Fact]
    public void APSTRemovedByReferenceLeavesTheList()
    {
        PSTList list = new PSTList(trace);
        PST a = list.AddPST(@"C:\pst\a.pst");
        list.AddPST(@"C:\pst\b.pst");
        Assert.True(list.RemovePST(a));
        Assert.Equal(1, list.NumberPST);
        Assert.Equal(new[] { @"C:\pst\b.pst" }, list.GetAllPSTPath());
    }

    /// <summary>
    /// NoInlining keeps the second list's only reference inside this frame, so the list is
    /// unreachable after the call and GC.Collect can finalize it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static void DisposeOneListAndDropAnother()
    {
        new MAPIProfileList(trace).Dispose();
        new MAPIProfileList(trace);
    }

    [Fact]
    public void AProfileListIsCountedOutOnceWhetherDisposedOrFinalized()
    {
        int before = MAPIProfileList.Count;
        DisposeOneListAndDropAnother();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Assert.Equal(before, MAPIProfileList.Count);
    }
}
