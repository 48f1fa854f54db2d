/*
 * Stand-in for the native PDF2Image.dll that src/PDF2Image.cs calls through DllImport.
 * PDF loading and rendering are handed on to poppler-cpp, image writing to Magick++.
 * It holds no licence: PDF2ImageInitialize refuses every PIN. Tests alone start it through
 * PDF2ImageTestInitialize.
 */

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

    struct Document
    {
        std::unique_ptr<poppler::document> pdf;
        double resolution = 72;
    };

    // The finalizer of PDF2Image.Document calls Close on its own thread, so every call locks.
    std::mutex guard;
    bool initialized = false;
    uint32_t lastDocID = 0;
    std::map<uint32_t, Document> documents;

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
        std::lock_guard<std::mutex> lock(guard);
        if (!initialized)
            return NotInitialized;
        Document document;
        if (uint32_t error = Load(inFilePath, templateFilePath, password, document))
            return error;
        do
            lastDocID++;
        while (lastDocID == 0 || documents.count(lastDocID));
        documents[lastDocID] = std::move(document);
        *docID = lastDocID;
        return 0;
    }

    uint32_t PDF2ImageGetPagesNum(uint32_t docID, uint32_t *pagesNum)
    {
        return WithDocument(docID, [&](Document &document) { *pagesNum = document.pdf->pages(); return 0u; });
    }

    uint32_t PDF2ImageClose(uint32_t docID)
    {
        return WithDocument(docID, [&](Document &) { documents.erase(docID); return 0u; });
    }
}
