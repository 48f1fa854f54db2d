using System;
using System.IO;

/// <summary>
/// Converts a PDF into images as the library's callers do: start the licence, open the document,
/// convert it, close it and shut down.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        PDF2Image.Format format = 0;
        
        if (args.Length < 4 || !Enum.TryParse(args[3], out format))
        {
            Console.Error.WriteLine("usage: Example PIN input.pdf outDir " + string.Join("|", Enum.GetNames<PDF2Image.Format>()) + " [password]");
            return 1;
        }
        
        try
        {
            PDF2Image.Initialize(args[0]);
            
            var document = new PDF2Image.Document(args[1], "", args.Length > 4 ? args[4] : "");
            
            Console.WriteLine("pages: " + document.GetPagesNum());
            document.Convert(args[2], Path.GetFileNameWithoutExtension(args[1]), format);
            document.Close();
            
            PDF2Image.UnInitialize();
            return 0;
        }
        catch (IXRORIO.Exception e)
        {
            Console.Error.WriteLine(e.GetErrorCode());
            return 1;
        }
    }
}
