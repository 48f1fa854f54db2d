using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

// The stand-in's state is process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test begins behind the licence check, in the state that a successful Initialize leaves,
/// with an empty output folder, and ends uninitialized.
/// </summary>
public abstract class StandIn : IDisposable
{
    protected static readonly string Pages = Path.Combine(AppContext.BaseDirectory, "data", "pages.pdf");
    protected static readonly string Locked = Path.Combine(AppContext.BaseDirectory, "data", "locked.pdf");
    protected readonly string outDir = Directory.CreateTempSubdirectory("pdf2image").FullName;

    [DllImport("PDF2Image.dll", EntryPoint = "PDF2ImageTestInitialize")]
    protected static extern void TestInitialize();

    protected StandIn()
    {
        TestInitialize();
    }

    public void Dispose()
    {
        PDF2Image.UnInitialize();
        Directory.Delete(outDir, true);
    }

    protected static void AssertError(IXRORIO.Exception.ErrorCode expected, Action call)
    {
        Assert.Equal(expected, Assert.Throws<IXRORIO.Exception>(call).GetErrorCode());
    }
}
