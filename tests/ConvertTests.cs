/*
 * Renders the three-page test PDF through the one-step PDF2Image.Convert and through an opened
 * Document, then inspects the per-test output folder: file names, leading bytes, frame or
 * directory counts and pixel widths read from image headers. Each page has its own width, so
 * widths show which page was rendered and at what resolution.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ErrorCode = IXRORIO.Exception.ErrorCode;
using Format = PDF2Image.Format;

public class ConvertTests : StandIn
{
    // The widths of pages.pdf's three pages at 72 DPI, one pixel a point.
    private static readonly int[] Widths = { 100, 150, 200 };

    /// <summary>
    /// Sorted by name so comparisons with expected arrays do not depend on the order in which the
    /// file system lists files.
    /// </summary>
    private string[] Written()
    {
        return Directory.GetFiles(outDir).Select(Path.GetFileName).OrderBy(name => name).ToArray();
    }

    /// <summary>
    /// PNG stores the width big-endian in its first chunk, after the 8-byte signature and the
    /// 8-byte chunk header, so bytes 00 00 00 96 give 150.
    /// </summary>
    private int PngWidth(string name)
    {
        byte[] header = File.ReadAllBytes(Path.Combine(outDir, name));
        return (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
    }

    [Theory]
    [InlineData(Format.BMP, "bmp", "42-4D")]
    [InlineData(Format.JPEG, "jpg", "FF-D8")]
    [InlineData(Format.GIF, "gif", "47-49-46-38")]
    [InlineData(Format.TIFF, "tif", "49-49-2A")]
    [InlineData(Format.PNG, "png", "89-50-4E-47")]
    public void OneStepConvertWritesAFileAPage(Format format, string extension, string signature)
    {
        PDF2Image.Convert(Pages, outDir, "page", format);

        Assert.Equal(new[] { 1, 2, 3 }.Select(pageNo => $"page_{pageNo}.{extension}"), Written());
        foreach (string name in Written())
            Assert.StartsWith(signature, BitConverter.ToString(File.ReadAllBytes(Path.Combine(outDir, name))));
        if (format == Format.PNG)
            Assert.Equal(Widths, Written().Select(PngWidth));
    }

    [Theory]
    [InlineData(Format.GIFMultiframe, "all.gif", "47-49-46-38")]
    [InlineData(Format.TIFFMultipage, "all.tif", "49-49-2A")]
    public void OneStepConvertWritesOneFileOfAllPages(Format format, string name, string signature)
    {
        PDF2Image.Convert(Pages, outDir, "all", format);

        Assert.Equal(new[] { name }, Written());
        byte[] bytes = File.ReadAllBytes(Path.Combine(outDir, name));
        Assert.StartsWith(signature, BitConverter.ToString(bytes));
        // Counting the GIF's image descriptors or following the TIFF's directory chain must find
        // all three pages in the one file.
        Assert.Equal(3, format == Format.GIFMultiframe ? GifFrames(bytes) : TiffPages(bytes));
        // The GIF's logical screen width, little-endian at byte 6, must equal the widest page.
        if (format == Format.GIFMultiframe)
            Assert.Equal(Widths[2], BitConverter.ToUInt16(bytes, 6));
    }

    /// <summary>
    /// Walks the GIF's blocks: a 0x2C image descriptor starts each frame, 0x21 an extension and
    /// 0x3B ends the file. Color tables are skipped by their size bits.
    /// </summary>
    private static int GifFrames(byte[] bytes)
    {
        int frames = 0;
        // Skips the 13-byte header and screen descriptor, plus a global color table when bit 0x80
        // of the packed byte is set, sized 3 << (n + 1) bytes, so n = 7 gives 768.
        int at = 13 + ((bytes[10] & 0x80) != 0 ? 3 << ((bytes[10] & 7) + 1) : 0);
        while (bytes[at] != 0x3B)
        {
            if (bytes[at] == 0x2C)
            {
                frames++;
                // Steps over the 10-byte image descriptor, any local color table and the LZW code
                // size byte that comes before the image data.
                at += 11 + ((bytes[at + 9] & 0x80) != 0 ? 3 << ((bytes[at + 9] & 7) + 1) : 0);
            }
            else
                at += 2;
            // Image data and extensions both go on as length-prefixed sub-blocks until a zero
            // length, which the at++ below steps over.
            while (bytes[at] != 0)
                at += bytes[at] + 1;
            at++;
        }
        return frames;
    }

    /// <summary>
    /// Follows the chain of TIFF directories, each ending with the offset of the next one.
    /// </summary>
    private static int TiffPages(byte[] bytes)
    {
        int pages = 0;
        // A directory is a 2-byte entry count, then 12-byte entries, then the next offset, so one
        // at byte 8 with 10 entries links on from byte 130.
        for (int offset = BitConverter.ToInt32(bytes, 4); offset != 0; pages++)
            offset = BitConverter.ToInt32(bytes, offset + 2 + 12 * BitConverter.ToUInt16(bytes, offset));
        return pages;
    }

    [Fact]
    public void DocumentConvertsTheLastSelection()
    {
        var document = new PDF2Image.Document(Pages);

        document.SelectPage(2);
        document.Convert(outDir, "one", Format.PNG);
        Assert.Equal(new[] { "one_2.png" }, Written());
        Assert.Equal(Widths[1], PngWidth("one_2.png"));

        document.SelectPageRange(2, 3);
        document.Convert(outDir, "range", Format.PNG);
        // Earlier output stays in the folder, so each expected list includes what previous
        // conversions wrote.
        Assert.Equal(new[] { "one_2.png", "range_2.png", "range_3.png" }, Written());

        document.RemoveSelection();
        document.Convert(outDir, "all", Format.PNG);
        // Six files in all: one single page, a two-page range, then all three pages.
        Assert.Equal(1 + 2 + 3, Written().Length);
        Assert.Equal(Widths, new[] { "all_1.png", "all_2.png", "all_3.png" }.Select(PngWidth));

        document.Close();
    }

    [Fact]
    public void SelectionOutOfRangeIsRefusedAndKept()
    {
        var document = new PDF2Image.Document(Pages);
        document.SelectPage(3);

        // A reversed range, a page past the last and page 0 are each refused without replacing the
        // page-3 selection.
        AssertError(ErrorCode.PCVOutOfRange, () => document.SelectPageRange(3, 2));
        AssertError(ErrorCode.PCVOutOfRange, () => document.SelectPage(4));
        AssertError(ErrorCode.PCVOutOfRange, () => document.SelectPage(0));
        document.Convert(outDir, "kept", Format.PNG);
        Assert.Equal(new[] { "kept_3.png" }, Written());

        document.Close();
    }

    [Fact]
    public void TemplateSetsTheResolution()
    {
        string template = Path.Combine(outDir, "fine.tpl");
        // At 144 DPI page 1 renders at twice its 72 DPI width.
        File.WriteAllText(template, "# rendering\nresolution=144\n");

        var document = new PDF2Image.Document(Pages, template);
        document.SelectPage(1);
        document.Convert(outDir, "open", Format.PNG);
        document.Close();
        document = new PDF2Image.Document(Pages);
        document.SelectPage(1);
        document.Convert(outDir, "convert", Format.PNG, template);
        document.Close();
        PDF2Image.Convert(Pages, outDir, "step", Format.PNG, template);

        Assert.Equal(2 * Widths[0], PngWidth("open_1.png"));
        Assert.Equal(2 * Widths[0], PngWidth("convert_1.png"));
        Assert.Equal(2 * Widths[0], PngWidth("step_1.png"));
    }

    [Fact]
    public void ConvertReportsBadArguments()
    {
        var document = new PDF2Image.Document(Pages);

        AssertError(ErrorCode.PCVFileCreate, () => document.Convert(Path.Combine(outDir, "missing"), "page", Format.PNG));
        AssertError(ErrorCode.WrongFormat, () => document.Convert(outDir, "page", (Format)0));
        AssertError(ErrorCode.WrongParam, () => document.Convert(outDir, "", Format.PNG));
        document.Close();
        AssertError(ErrorCode.ItemtNotFound, () => document.Convert(outDir, "page", Format.PNG));
        AssertError(ErrorCode.PCVFileCreate, () => PDF2Image.Convert(Pages, Path.Combine(outDir, "missing"), "page", Format.PNG));
        // None of the failing calls leaves a file behind.
        Assert.Empty(Written());
    }
}
