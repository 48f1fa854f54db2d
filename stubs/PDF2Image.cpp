/*
 * Stand-in for the native PDF2Image.dll that src/PDF2Image.cs calls through DllImport.
 * PDF loading and rendering are handed on to poppler-cpp, image writing to Magick++.
 * It holds no licence: PDF2ImageInitialize refuses every PIN. Tests alone start it through
 * PDF2ImageTestInitialize.
 */

#include <algorithm>
#include <charconv>
#include <cstdint>
#include <fstream>
#include <map>
#include <memory>
#include <mutex>
#include <string>
#include <vector>

#include <Magick++.h>
#include <poppler-document.h>
#include <poppler-page.h>
#include <poppler-page-renderer.h>

namespace
{
    /// The values of IXRORIO.Exception.ErrorCode that this stand-in returns.
    enum ErrorCode : uint32_t
    {
        WrongParam              = 0x2,
        WrongFormat             = 0x3,
        UnrecognizedFileType    = 0x5,
        ItemtNotFound           = 0x6,
        NotInitialized          = 0x7,
        LMLInvalidPIN           = 0x7D7,
        PCVOutOfRange           = 0xBBC,
        PCVFileCreate           = 0xBCE,
        PCVFileOpen             = 0xBCF,
        PDLPDFWrongPassword     = 0xFBA,
        PDLFileOpen             = 0xFC5
    };

    /// The values of PDF2Image.Format that write all pages into one file.
    const uint8_t GIFMultiframe = 4;
    const uint8_t TIFFMultipage = 6;
    const char *extensions[] = { nullptr, "bmp", "jpg", "gif", "gif", "tif", "tif", "png" };

    struct Document
    {
        std::unique_ptr<poppler::document> pdf;
        double resolution = 72;
        // Page numbers count from 1, so a first page of 0 means no selection: every page.
        uint32_t firstPageNo = 0;
        uint32_t lastPageNo = 0;
    };

    // The finalizer of PDF2Image.Document calls Close on its own thread, so every call locks.
    std::mutex guard;
    bool initialized = false;
    uint32_t lastDocID = 0;
    std::map<uint32_t, Document> documents;
    const bool magickReady = (Magick::InitializeMagick(nullptr), true);

    std::string ToUTF8(const char16_t *text)
    {
        if (!text)
            return std::string();
        poppler::ustring wide;
        wide.assign(reinterpret_cast<const unsigned short *>(text), std::char_traits<char16_t>::length(text));
        poppler::byte_array bytes = wide.to_utf8();
        return std::string(bytes.begin(), bytes.end());
    }

    /// An empty path means no template. Otherwise its line "resolution=N" sets the DPI.
    uint32_t ReadTemplate(const char16_t *templateFilePath, double &resolution)
    {
        std::string path = ToUTF8(templateFilePath);
        if (path.empty())
            return 0;
        std::ifstream file(path);
        if (!file)
            return PCVFileOpen;
        std::string line;
        while (std::getline(file, line))
        {
            if (!line.empty() && line.back() == '\r')
                line.pop_back();
            if (line.rfind("resolution=", 0) != 0)
                continue;
            const char *first = line.data() + 11, *last = line.data() + line.size();
            uint32_t dpi = 0;
            std::from_chars_result result = std::from_chars(first, last, dpi);
            if (first == last || result.ec != std::errc() || result.ptr != last || dpi == 0)
                return WrongParam;
            resolution = dpi;
        }
        return 0;
    }

    uint32_t Load(const char16_t *inFilePath, const char16_t *templateFilePath, const char *password, Document &document)
    {
        std::string path = ToUTF8(inFilePath);
        if (path.empty())
            return WrongParam;
        if (!std::ifstream(path))
            return PDLFileOpen;
        if (uint32_t error = ReadTemplate(templateFilePath, document.resolution))
            return error;
        std::string secret = password ? password : "";
        document.pdf.reset(poppler::document::load_from_file(path, secret, secret));
        if (!document.pdf)
            return UnrecognizedFileType;
        // Nothing else may be asked of a locked document: pages() on it crashes.
        if (document.pdf->is_locked())
            return PDLPDFWrongPassword;
        return 0;
    }

    uint32_t Write(const Document &document, const char16_t *outDirPath, const char16_t *baseFileName, uint8_t format, const char16_t *templateFilePath)
    {
        std::string outDir = ToUTF8(outDirPath), baseName = ToUTF8(baseFileName);
        if (outDir.empty() || baseName.empty())
            return WrongParam;
        if (format < 1 || format > 7)
            return WrongFormat;
        double resolution = document.resolution;
        if (uint32_t error = ReadTemplate(templateFilePath, resolution))
            return error;

        uint32_t firstPageNo = document.firstPageNo ? document.firstPageNo : 1;
        uint32_t lastPageNo = document.firstPageNo ? document.lastPageNo : document.pdf->pages();
        poppler::page_renderer renderer;
        renderer.set_paper_color(0xFFFFFFFF);
        std::vector<Magick::Image> images;
        for (uint32_t pageNo = firstPageNo; pageNo <= lastPageNo; pageNo++)
        {
            std::unique_ptr<poppler::page> page(document.pdf->create_page(pageNo - 1));
            poppler::image rendered = renderer.render_page(page.get(), resolution, resolution);
            // The renderer gives 32-bit pixels, blue first; the opaque alpha byte is skipped.
            images.emplace_back(rendered.width(), rendered.height(), "BGRP", Magick::CharPixel, rendered.const_data());
        }

        if (format == GIFMultiframe)
        {
            // A GIF's screen takes the first frame's page size: make it hold the largest page.
            size_t width = 0, height = 0;
            for (const Magick::Image &image : images)
            {
                width = std::max(width, image.columns());
                height = std::max(height, image.rows());
            }
            images[0].page(Magick::Geometry(width, height));
        }

        std::string path = outDir + "/" + baseName;
        try
        {
            if (format == GIFMultiframe || format == TIFFMultipage)
                Magick::writeImages(images.begin(), images.end(), path + "." + extensions[format]);
            else
                for (uint32_t pageNo = firstPageNo; pageNo <= lastPageNo; pageNo++)
                    images[pageNo - firstPageNo].write(path + "_" + std::to_string(pageNo) + "." + extensions[format]);
        }
        catch (const Magick::Exception &)
        {
            return PCVFileCreate;
        }
        return 0;
    }

    uint32_t Select(Document &document, uint32_t firstPageNo, uint32_t lastPageNo)
    {
        if (firstPageNo == 0 || firstPageNo > lastPageNo || lastPageNo > static_cast<uint32_t>(document.pdf->pages()))
            return PCVOutOfRange;
        document.firstPageNo = firstPageNo;
        document.lastPageNo = lastPageNo;
        return 0;
    }

    /// Runs a call on a PDF loaded as PDF2ImageOpen loads it.
    template <typename Call>
    uint32_t WithLoaded(const char16_t *inFilePath, const char16_t *templateFilePath, const char *password, Call call)
    {
        std::lock_guard<std::mutex> lock(guard);
        if (!initialized)
            return NotInitialized;
        Document document;
        if (uint32_t error = Load(inFilePath, templateFilePath, password, document))
            return error;
        return call(document);
    }

    /// Runs a per-document call on an open handle.
    template <typename Call>
    uint32_t WithDocument(uint32_t docID, Call call)
    {
        std::lock_guard<std::mutex> lock(guard);
        if (!initialized)
            return NotInitialized;
        auto found = documents.find(docID);
        if (found == documents.end())
            return ItemtNotFound;
        return call(found->second);
    }
}

extern "C"
{
    uint32_t PDF2ImageInitialize(const char *pin)
    {
        // No licence stands behind this stand-in, so no PIN is valid.
        return LMLInvalidPIN;
    }

    /// Only tests call this: it leaves the state that a successful Initialize would.
    void PDF2ImageTestInitialize()
    {
        std::lock_guard<std::mutex> lock(guard);
        initialized = true;
    }

    void PDF2ImageUnInitialize()
    {
        std::lock_guard<std::mutex> lock(guard);
        documents.clear();
        initialized = false;
    }

    uint32_t PDF2ImageOpen(const char16_t *inFilePath, uint32_t *docID, const char16_t *templateFilePath, const char *password)
    {
        return WithLoaded(inFilePath, templateFilePath, password, [&](Document &document)
        {
            do
                lastDocID++;
            while (lastDocID == 0 || documents.count(lastDocID));
            documents[lastDocID] = std::move(document);
            *docID = lastDocID;
            return 0u;
        });
    }

    uint32_t PDF2Image(const char16_t *inFilePath, const char16_t *outDirPath, const char16_t *baseFileName, uint8_t format, const char16_t *templateFilePath, const char *password)
    {
        return WithLoaded(inFilePath, templateFilePath, password, [&](Document &document) { return Write(document, outDirPath, baseFileName, format, nullptr); });
    }

    uint32_t PDF2ImageGetPagesNum(uint32_t docID, uint32_t *pagesNum)
    {
        return WithDocument(docID, [&](Document &document) { *pagesNum = document.pdf->pages(); return 0u; });
    }

    uint32_t PDF2ImageSelectPage(uint32_t docID, uint32_t pageNo)
    {
        return WithDocument(docID, [&](Document &document) { return Select(document, pageNo, pageNo); });
    }

    uint32_t PDF2ImageSelectPageRange(uint32_t docID, uint32_t firstPageNo, uint32_t lastPageNo)
    {
        return WithDocument(docID, [&](Document &document) { return Select(document, firstPageNo, lastPageNo); });
    }

    uint32_t PDF2ImageRemoveSelection(uint32_t docID)
    {
        return WithDocument(docID, [&](Document &document) { document.firstPageNo = document.lastPageNo = 0; return 0u; });
    }

    uint32_t PDF2ImageConvert(uint32_t docID, const char16_t *outDirPath, const char16_t *baseFileName, uint8_t format, const char16_t *templateFilePath)
    {
        return WithDocument(docID, [&](Document &document) { return Write(document, outDirPath, baseFileName, format, templateFilePath); });
    }

    uint32_t PDF2ImageClose(uint32_t docID)
    {
        return WithDocument(docID, [&](Document &) { documents.erase(docID); return 0u; });
    }
}
