/*
 * Checks the licence and document lifecycle: Initialize refusing PINs, calls refused once
 * uninitialized, page counting, opening with a password, the error code for each kind of bad input
 * file, and Close being repeatable. Each test starts from the state that the StandIn base's
 * TestInitialize sets up.
 */
using System;
using System.IO;
using Xunit;
using ErrorCode = IXRORIO.Exception.ErrorCode;

public class DocumentTests : StandIn
{
    [Fact]
    public void InitializeRefusesEveryPin()
    {
        AssertError(ErrorCode.LMLInvalidPIN, () => PDF2Image.Initialize("any PIN"));
        AssertError(ErrorCode.LMLInvalidPIN, () => PDF2Image.Initialize(""));
    }

    [Fact]
    public void CallsOutsideInitializeAreRefused()
    {
        // UnInitialize undoes the base class's TestInitialize, so opening and one-step conversion
        // both report NotInitialized until TestInitialize runs again.
        PDF2Image.UnInitialize();
        AssertError(ErrorCode.NotInitialized, () => new PDF2Image.Document(Pages));
        AssertError(ErrorCode.NotInitialized, () => PDF2Image.Convert(Pages, outDir, "page", PDF2Image.Format.PNG));

        TestInitialize();
        new PDF2Image.Document(Pages).Close();
        PDF2Image.UnInitialize();
        AssertError(ErrorCode.NotInitialized, () => new PDF2Image.Document(Pages));
    }

    [Fact]
    public void DocumentCountsItsPages()
    {
        var document = new PDF2Image.Document(Pages);
        Assert.Equal(3u, document.GetPagesNum());
        document.Close();
    }

    [Fact]
    public void LockedDocumentNeedsItsPassword()
    {
        var document = new PDF2Image.Document(Locked, "", "secret");
        Assert.Equal(3u, document.GetPagesNum());
        document.Close();
        // A wrong password and no password at all fail alike.
        AssertError(ErrorCode.PDLPDFWrongPassword, () => new PDF2Image.Document(Locked, "", "wrong"));
        AssertError(ErrorCode.PDLPDFWrongPassword, () => new PDF2Image.Document(Locked));
    }

    [Fact]
    public void OpenReportsBadFiles()
    {
        string notPdf = Path.Combine(outDir, "note.txt");
        File.WriteAllText(notPdf, "not a PDF");
        string badTemplate = Path.Combine(outDir, "bad.tpl");
        File.WriteAllText(badTemplate, "resolution=-5");

        // An empty path is a bad argument, while a path to no file fails on opening.
        AssertError(ErrorCode.WrongParam, () => new PDF2Image.Document(""));
        AssertError(ErrorCode.PDLFileOpen, () => new PDF2Image.Document(Path.Combine(outDir, "missing.pdf")));
        AssertError(ErrorCode.UnrecognizedFileType, () => new PDF2Image.Document(notPdf));
        AssertError(ErrorCode.PCVFileOpen, () => new PDF2Image.Document(Pages, Path.Combine(outDir, "missing.tpl")));
        // A template that exists but holds a negative resolution is refused as WrongParam.
        AssertError(ErrorCode.WrongParam, () => new PDF2Image.Document(Pages, badTemplate));
    }

    [Fact]
    public void CloseIsHarmlessTwiceAndEndsTheHandle()
    {
        var document = new PDF2Image.Document(Pages);
        document.Close();
        document.Close();
        AssertError(ErrorCode.ItemtNotFound, () => document.GetPagesNum());

        // An unclosed Document whose native close fails is finalized without ending the process.
        ((Action)(() => new PDF2Image.Document(Pages)))();
        PDF2Image.UnInitialize();
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
}
