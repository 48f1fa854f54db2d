/*
 * pdf2image.net
 * Version:     5.0.19
 */

using System;
using System.Runtime.InteropServices;

public abstract class PDF2Image
{
    /// <summary>
    /// Initializes the native library with a string sent as an 8-bit ANSI string rather than
    /// UTF-16. Any non-zero result becomes an IXRORIO.Exception. The wrapper does not check whether
    /// other calls run before this one; that is left to the native result codes.
    /// </summary>
    public static void Initialize(string password)
    {
        Verify(Initialize_(password));
    }
    
    /// <summary>
    /// Converts a whole file in one native call without keeping a document handle. The format goes
    /// over as its byte value, so Format.PNG travels as 7. Omitted optional arguments are sent as
    /// empty strings, not null.
    /// </summary>
    public static void Convert(string inFilePath, string outDirPath, string baseFileName, Format format, string templateFilePath = "", string password = "")
    {
        // The arguments match the string-first Convert_ overload, which binds to the "PDF2Image"
        // entry point, not to "PDF2ImageConvert".
        Verify(Convert_(inFilePath, outDirPath, baseFileName, (byte)format, templateFilePath, password));
    }
    
    /// <summary>
    /// This is the only call whose native function returns nothing. It skips Verify, so a failure
    /// here can never surface as an exception.
    /// </summary>
    public static void UnInitialize()
    {
        UnInitialize_();
    }
    
    /// <summary>
    /// Zero is the only success code. Any other value becomes a IXRORIO.Exception that carries the
    /// raw code, so callers can read it back through GetErrorCode.
    /// </summary>
    private static void Verify(uint errorCode)
    {
        if (errorCode != 0)
            throw new IXRORIO.Exception(errorCode);
    }
    
    /// <summary>
    /// Wraps one native document handle. The constructor opens it, the Select and RemoveSelection
    /// calls change native state tied to that handle, and Convert and GetPagesNum act on it. Close
    /// or the finalizer releases it. The wrapper itself keeps no page selection.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Holds the handle the native library returns. Zero marks a document that was never opened
        /// or is already closed, and Close tests for exactly that.
        /// </summary>
        private uint docID;
        
        /// <summary>
        /// Open_ writes the new handle into docID by reference. If Verify then throws, the
        /// constructor fails but the object still exists, so its finalizer later runs Close against
        /// whatever docID holds.
        /// </summary>
        public Document(string inFilePath, string templateFilePath = "", string password = "")
        {
            Verify(Open_(inFilePath, ref docID, templateFilePath, password));
        }
        
        /// <summary>
        /// This releases the native document if the caller never called Close. It goes through the
        /// same zero check, so an explicit Close followed by finalization closes only once. A failed
        /// native close is dropped here, as an exception on the finalizer thread ends the process.
        /// </summary>
        ~Document()
        {
            try
            {
                Close();
            }
            catch (IXRORIO.Exception)
            {
            }
        }
        
        /// <summary>
        /// The page number goes to the native library unchanged. The wrapper does not enforce
        /// whether numbering starts at 0 or 1, or any upper bound, so out-of-range values come back
        /// as error codes.
        /// </summary>
        public void SelectPage(uint pageNo)
        {
            // None of the handle-based methods checks docID. After Close they pass 0, and the
            // native result decides what happens.
            Verify(SelectPage_(docID, pageNo));
        }
        
        /// <summary>
        /// Both bounds go to the native library as given. The wrapper does not check that
        /// firstPageNo is less than or equal to lastPageNo.
        /// </summary>
        public void SelectPageRange(uint firstPageNo, uint lastPageNo)
        {
            Verify(SelectPageRange_(docID, firstPageNo, lastPageNo));
        }
        
        /// <summary>
        /// Clears, on the native side, whatever SelectPage or SelectPageRange set for this handle.
        /// </summary>
        public void RemoveSelection()
        {
            Verify(RemoveSelection_(docID));
        }
        
        /// <summary>
        /// Uses the uint-first Convert_ overload, which binds to the "PDF2ImageConvert" entry
        /// point. Unlike the static Convert, it takes no password, because the document was already
        /// opened with one.
        /// </summary>
        public void Convert(string outDirPath, string baseFileName, Format format, string templateFilePath = "")
        {
            Verify(Convert_(docID, outDirPath, baseFileName, (byte)format, templateFilePath));
        }
        
        /// <summary>
        /// Safe to call more than once: a second call sees docID equal to 0 and does nothing.
        /// </summary>
        public void Close()
        {
            if (docID != 0)
            {
                // Verify runs before the reset. If the native close fails, the exception skips the
                // next line, docID stays non-zero, and a later Close or the finalizer tries again.
                Verify(Close_(docID));
                // Reached only after a successful native close. From here on, both Close and the
                // finalizer skip the native call.
                docID = 0;
            }
        }
        
        /// <summary>
        /// Returns the page count the native library reports for this handle.
        /// </summary>
        public uint GetPagesNum()
        {
            // Starts at 0, but this value is returned only when Verify passes. On failure the
            // method throws instead of returning 0.
            uint pagesNum = 0;
            
            Verify(GetPagesNum_(docID, ref pagesNum));
            
            return pagesNum;
        }
    }
    
    /// <summary>
    /// These are the byte values passed as the format argument to both Convert_ overloads. No
    /// member has the value 0, so default(Format) is not a named format.
    /// </summary>
    public enum Format : byte
    {
        BMP = 1,
        JPEG = 2,
        GIF = 3,
        /// <summary>
        /// This is a separate value from GIF (3). The native library receives 4 and decides how the
        /// frames are produced.
        /// </summary>
        GIFMultiframe = 4,
        TIFF = 5,
        /// <summary>
        /// This is a separate value from TIFF (5). The native library receives 6 and decides how
        /// the pages are produced.
        /// </summary>
        TIFFMultipage = 6,
        PNG = 7
    }

    /// <summary>
    /// Every import uses ExactSpelling, so the runtime looks up the entry point by this exact name
    /// with no A or W suffix. Per-parameter MarshalAs attributes override CharSet: PIN and password
    /// strings go as LPStr, paths as LPWStr. SetLastError is set, but the wrapper never reads
    /// Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("PDF2Image.dll", EntryPoint = "PDF2ImageInitialize", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U4)]
    private static extern uint Initialize_([MarshalAs(UnmanagedType.LPStr)] string pin);

    /// <summary>
    /// The two Convert_ overloads differ only in the type of their first parameter: a string path
    /// here, a uint handle below. The compiler picks one from that argument alone.
    /// </summary>
    [DllImport("PDF2Image.dll", EntryPoint = "PDF2Image", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U4)]
    private static extern uint Convert_([MarshalAs(UnmanagedType.LPWStr)] string inFilePath, [MarshalAs(UnmanagedType.LPWStr)] string outDirPath, [MarshalAs(UnmanagedType.LPWStr)] string baseFileName, [MarshalAs(UnmanagedType.U1)] byte format, [MarshalAs(UnmanagedType.LPWStr)] string templateFilePath, [MarshalAs(UnmanagedType.LPStr)] string password);

    /// <summary>
    /// The handle comes back through the ref parameter, which is why the constructor passes the
    /// docID field directly.
    /// </summary>
    [DllImport("PDF2Image.dll", EntryPoint = "PDF2ImageOpen", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U4)]
    private static extern uint Open_([MarshalAs(UnmanagedType.LPWStr)] string inFilePath, [MarshalAs(UnmanagedType.U4)] ref uint docID, [MarshalAs(UnmanagedType.LPWStr)] string templateFilePath, [MarshalAs(UnmanagedType.LPStr)] string password);

    /// <summary>
    /// The count comes back through the ref parameter, and the return value is only the status
    /// code.
    /// </summary>
    [DllImport("PDF2Image.dll", EntryPoint = "PDF2ImageGetPagesNum", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U4)]
    private static extern uint GetPagesNum_([MarshalAs(UnmanagedType.U4)] uint docID, [MarshalAs(UnmanagedType.U4)] ref uint pagesNum);

    [DllImport("PDF2Image.dll", EntryPoint = "PDF2ImageSelectPage", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U4)]
    private static extern uint SelectPage_([MarshalAs(UnmanagedType.U4)] uint docID, [MarshalAs(UnmanagedType.U4)] uint pageNo);

    [DllImport("PDF2Image.dll", EntryPoint = "PDF2ImageSelectPageRange", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U4)]
    private static extern uint SelectPageRange_([MarshalAs(UnmanagedType.U4)] uint docID, [MarshalAs(UnmanagedType.U4)] uint firstPageNo, [MarshalAs(UnmanagedType.U4)] uint lastPageNo);

    [DllImport("PDF2Image.dll", EntryPoint = "PDF2ImageRemoveSelection", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U4)]
    private static extern uint RemoveSelection_([MarshalAs(UnmanagedType.U4)] uint docID);

    [DllImport("PDF2Image.dll", EntryPoint = "PDF2ImageConvert", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U4)]
    private static extern uint Convert_([MarshalAs(UnmanagedType.U4)] uint docID, [MarshalAs(UnmanagedType.LPWStr)] string outDirPath, [MarshalAs(UnmanagedType.LPWStr)] string baseFileName, [MarshalAs(UnmanagedType.U1)] byte format, [MarshalAs(UnmanagedType.LPWStr)] string templateFilePath);

    [DllImport("PDF2Image.dll", EntryPoint = "PDF2ImageClose", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U4)]
    private static extern uint Close_([MarshalAs(UnmanagedType.U4)] uint docID);

    /// <summary>
    /// Has no return marshaling, unlike every other import, which returns a U4 status.
    /// </summary>
    [DllImport("PDF2Image.dll", EntryPoint = "PDF2ImageUnInitialize", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    private static extern void UnInitialize_();
}

namespace IXRORIO
{
    /// <summary>
    /// Carries a native status code and sets no custom message, so Message is the base
    /// System.Exception default.
    /// </summary>
    public class Exception : System.Exception
    {
        /// <summary>
        /// Protected so that subclasses can read or replace the code. Callers read it through
        /// GetErrorCode.
        /// </summary>
        protected ErrorCode errorCode;
        
        /// <summary>
        /// Casts any uint, including values with no named member; such values still round-trip
        /// through GetErrorCode as their number. Verify never passes 0 here, but a direct call
        /// could.
        /// </summary>
        public Exception(uint errorCode)
        {
            this.errorCode = (ErrorCode)errorCode;
        }
        
        /// <summary>
        /// Lets managed code raise an error with a named member instead of a raw native value.
        /// </summary>
        public Exception(ErrorCode errorCode)
        {
            this.errorCode = errorCode;
        }
        
        public ErrorCode GetErrorCode()
        {
            return errorCode;
        }

        /// <summary>
        /// Zero has no member, because Verify treats it as success. The named codes fall into bands
        /// by prefix: 1 to 9, then 1001 (0x3E9), 2001 (0x7D1), 3001 (0xBB9) and 4001 (0xFA1)
        /// upward, with Unmapped alone at 5001 (0x1389).
        /// </summary>
        public enum ErrorCode : uint
        {
            Unknown                             = 0x1,
            WrongParam                          = 0x2,
            WrongFormat                         = 0x3,
            NoLicense                           = 0x4,
            UnrecognizedFileType                = 0x5,
            ItemtNotFound                       = 0x6,
            NotInitialized                      = 0x7,
            Inconsistency                       = 0x8,
            Busy                                = 0x9,
            /// <summary>
            /// This band starts at 0x3E9, which is 1001 in decimal, and runs to 0x3F7 (1015).
            /// </summary>
            CELWrongParam                       = 0x3E9,
            CELSystem                           = 0x3EA,
            CELNotEnoughResources               = 0x3EB,
            CELFileSystem                       = 0x3EC,
            CELNotEnoughMemory                  = 0x3ED,
            CELWrongFormat                      = 0x3EE,
            CELItemNotFound                     = 0x3EF,
            CELItemAlreadyExists                = 0x3F0,
            CELExternalResourceNotFound         = 0x3F1,
            CELInconsistency                    = 0x3F2,
            CELUnknown                          = 0x3F3,
            CELNotInitialized                   = 0x3F4,
            CELOperationNotAvailable            = 0x3F5,
            CELAborted                          = 0x3F6,
            CELJavaScriptEngineFailure          = 0x3F7,
            /// <summary>
            /// This band starts at 0x7D1, which is 2001 in decimal, and runs to 0x7DB (2011).
            /// </summary>
            LMLWrongParam                       = 0x7D1,
            LMLWrongFormat                      = 0x7D2,
            LMLItemNotFound                     = 0x7D3,
            LMLInconsistency                    = 0x7D4,
            LMLUnknown                          = 0x7D5,
            LMLOperationNotAvailable            = 0x7D6,
            LMLInvalidPIN                       = 0x7D7,
            LMLMissingUpgradePINBro             = 0x7D8,
            LMLClockTampering                   = 0x7D9,
            LMLDataTampering                    = 0x7DA,
            LMLBadLicense                       = 0x7DB,
            /// <summary>
            /// This band starts at 0xBB9, which is 3001 in decimal, and runs to 0xBDF (3039).
            /// </summary>
            PCVUnknown                          = 0xBB9,
            PCVNotImplemented                   = 0xBBA,
            PCVNotEnoughMemory                  = 0xBBB,
            PCVOutOfRange                       = 0xBBC,
            PCVInconsistency                    = 0xBBD,
            PCVItemNotFound                     = 0xBBE,
            PCVWrongParam                       = 0xBBF,
            PCVOperationNotAvailable            = 0xBC0,
            PCVNotInitialized                   = 0xBC1,
            PCVNotEnoughResources               = 0xBC2,
            PCVWrongFormat                      = 0xBC3,
            PCVExternalResourceNotFound         = 0xBC4,
            PCVAborted                          = 0xBC5,
            PCVTeighaEngineFailure              = 0xBC6,
            PCVOutDocCannotFitData              = 0xBC7,
            PCVNothingToConvert                 = 0xBC8,
            PCVFeatureNotAvailable              = 0xBC9,
            PCVMLCannotTrain                    = 0xBCA,
            PCVMLUncertainMatch                 = 0xBCB,
            PCVPDFStructure                     = 0xBCC,
            PCVPDFSyntax                        = 0xBCD,
            PCVFileCreate                       = 0xBCE,
            PCVFileOpen                         = 0xBCF,
            PCVFileSave                         = 0xBD0,
            PCVFileIO                           = 0xBD1,
            PCVOCREngineFailure                 = 0xBD2,
            PCVOCRLicense                       = 0xBD3,
            PCVOCREngineLoad                    = 0xBD4,
            PCVOCREngineModules                 = 0xBD5,
            PCVOCRImageLoad                     = 0xBD6,
            PCVOCRImagePreProcessing            = 0xBD7,
            PCVOCRLanguageSupport               = 0xBD8,
            PCVOCRPageRecognition               = 0xBD9,
            PCVOCRPageSynthesis                 = 0xBDA,
            PCVMSOfficeNotFound                 = 0xBDB,
            PCVMSOfficeNotSupportedVersion      = 0xBDC,
            PCVJavaScriptEngineFailure          = 0xBDD,
            PCVCannotMapCharacter               = 0xBDE,
            PCVObsoleteFeature                  = 0xBDF,
            /// <summary>
            /// This band starts at 0xFA1, which is 4001 in decimal, and runs to 0xFCD (4045).
            /// </summary>
            PDLUnknown                          = 0xFA1,
            PDLNotImplemented                   = 0xFA2,
            PDLNotEnoughMemory                  = 0xFA3,
            PDLOutOfRange                       = 0xFA4,
            PDLInconsistency                    = 0xFA5,
            PDLObjectNotFound                   = 0xFA6,
            PDLObjectAlreadyExists              = 0xFA7,
            PDLWrongParam                       = 0xFA8,
            PDLSmallBuffer                      = 0xFA9,
            PDLObjNotSupportedOperation         = 0xFAA,
            PDLCannotMapCharacter               = 0xFAB,
            PDLNotInitialized                   = 0xFAC,
            PDLNotEnoughResources               = 0xFAD,
            PDLObjectBusy                       = 0xFAE,
            PDLWrongFormat                      = 0xFAF,
            PDLMissingResource                  = 0xFB0,
            PDLResourceDamaged                  = 0xFB1,
            PDLPDFStructure                     = 0xFB2,
            PDLPDFSyntax                        = 0xFB3,
            PDLPDFObjectDamaged                 = 0xFB4,
            PDLPDFResourceDamaged               = 0xFB5,
            PDLPDFStreamCorrupted               = 0xFB6,
            PDLPDFUnsupportedFeature            = 0xFB7,
            PDLPDFCRTTableFull                  = 0xFB8,
            PDLPDFIncompatibleVersion           = 0xFB9,
            PDLPDFWrongPassword                 = 0xFBA,
            PDLPDFNoSecHandler                  = 0xFBB,
            PDLPDFIncompatibleSecHandler        = 0xFBC,
            PDLPSStructure                      = 0xFBD,
            PDLPSSyntax                         = 0xFBE,
            PDLPSStackUnderflow                 = 0xFBF,
            PDLPSStackOverflow                  = 0xFC0,
            PDLPSTypeCheck                      = 0xFC1,
            PDLPSRangeCheck                     = 0xFC2,
            PDLPSUndefinedResult                = 0xFC3,
            PDLImgUnrecognizedFormat            = 0xFC4,
            PDLFileOpen                         = 0xFC5,
            PDLFileSave                         = 0xFC6,
            PDLFileCreate                       = 0xFC7,
            PDLFileIO                           = 0xFC8,
            PDLFileReadOnly                     = 0xFC9,
            PDLFileNotOpen                      = 0xFCA,
            PDLMMGeneralFailure                 = 0xFCB,
            PDLMMInconsistency                  = 0xFCC,
            PDLFormNoData                       = 0xFCD,
            /// <summary>
            /// At 0x1389, or 5001 in decimal, this is the only member above the PDL band.
            /// </summary>
            Unmapped                            = 0x1389
        };
    }
}
