/*
 * Merges PDF files, blank pages and images into one PDF with the Winnovative PDFMerge library,
 * driven by command-line arguments. The arguments are read in two passes. The first pass sets page
 * size, compression and orientation, which must be known before the PDFMerge object is built from
 * them. The second pass appends content in argument order and picks the output path. A bad enum
 * value or an empty pdf or image name prints usage and exits before anything is saved; otherwise
 * all appended items are written to the output file at the end.
 */
using System;
using System.Linq;

using Winnovative.PDFMerge;

namespace MergePDFDemo
{
    class Program
    {
        static void Main(string[] args)
        {
            // With no arguments there is nothing to merge, so only the usage text is shown.
            if (args.Length == 0)
            {
                InvalidArguments();
                return;
            }

            // These defaults stay in effect when the matching option is absent; an empty "/out:"
            // value also leaves the output name unchanged.
            string outputFile = "MergedDocument.pdf";
            PdfPageSize pageSize = PdfPageSize.A4;
            PDFCompressionLevel pdfCompressionLevel = PDFCompressionLevel.Best;
            PDFPageOrientation pdfPageOrientation = PDFPageOrientation.Portrait;

            // parse arguments
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];

                // Arguments not matching any prefix are skipped silently in both passes, so
                // content arguments are ignored here and option arguments are ignored in the
                // second pass.
                if (arg.StartsWith("/pagesize:"))
                {
                    string enumStr = arg.Substring("/pagesize:".Length, arg.Length - "/pagesize:".Length);

                    try
                    {
                        // Parsing ignores case, so "/pagesize:a3" works; Enum.Parse also accepts
                        // numeric text, even a number naming no member, without throwing.
                        pageSize = (PdfPageSize)Enum.Parse(typeof(PdfPageSize), enumStr, true);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Invalid page size.");
                        InvalidArguments();
                        return;
                    }
                }
                if (arg.StartsWith("/compression:"))
                {
                    string enumStr = arg.Substring("/compression:".Length, arg.Length - "/compression:".Length);

                    try
                    {
                        pdfCompressionLevel = (PDFCompressionLevel)Enum.Parse(typeof(PDFCompressionLevel), enumStr, true);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Invalid compression level.");
                        InvalidArguments();
                        return;
                    }
                }
                if (arg.StartsWith("/orientation:"))
                {
                    string enumStr = arg.Substring("/orientation:".Length, arg.Length - "/orientation:".Length);

                    try
                    {
                        pdfPageOrientation = (PDFPageOrientation)Enum.Parse(typeof(PDFPageOrientation), enumStr, true);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Invalid page orientation.");
                        InvalidArguments();
                        return;
                    }
                }
            }
            // end of parsing arguments

            // setup the conversion options
            PdfDocumentOptions documentOptions = new PdfDocumentOptions();

            // set PDF compression level
            documentOptions.PdfCompressionLevel = pdfCompressionLevel;

            // set page size
            documentOptions.PdfPageSize = pageSize;

            // set page orientation
            documentOptions.PdfPageOrientation = pdfPageOrientation;

            // The options are handed to the constructor, which is why the first pass must finish
            // before any content is appended.
            PDFMerge pdfMerge = new PDFMerge(documentOptions);

            // Set the license key
            // The license key is provided by Winnovative when purchasing the component
            // Component without a registration key will insert a notification string in the created PDF document
            pdfMerge.LicenseKey = "YOUR_LICENSE_KEY";

            // parse arguments
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];

                // If "/out:" appears more than once, the last non-empty value wins.
                if (arg.StartsWith("/out:"))
                {
                    string outFileArg = arg.Substring("/out:".Length, arg.Length - "/out:".Length);

                    // trim arg
                    outFileArg = RemoveQuotes(outFileArg).Trim();

                    // check if out file was specified
                    if (outFileArg != null && outFileArg.Length > 0)
                    {
                        outputFile = outFileArg;
                    }
                }
                if (arg.StartsWith("/pdf:"))
                {
                    string pdfFile = arg.Substring("/pdf:".Length, arg.Length - "/pdf:".Length);

                    // trim arg
                    pdfFile = RemoveQuotes(pdfFile).Trim();

                    // check if PDF file was specified
                    if (pdfFile != null && pdfFile.Length > 0)
                    {
                        // Append calls happen in the order the arguments appear, so the command
                        // line fixes the sequence of merged content.
                        pdfMerge.AppendPDFFile(pdfFile);
                    }
                    else
                    {
                        Console.WriteLine("Invalid pdf file name.");
                        InvalidArguments();
                        return;
                    }
                }
                // This is an exact, case-sensitive comparison, unlike the enum values, which are
                // parsed without regard to case.
                if (arg == "/emptypage")
                {
                    pdfMerge.AppendEmptyPage();
                }
                if (arg.StartsWith("/image:"))
                {
                    string imageFile = arg.Substring("/image:".Length, arg.Length - "/image:".Length);

                    // trim arg
                    imageFile = RemoveQuotes(imageFile).Trim();

                    // check if image file was specified
                    if (imageFile != null && imageFile.Length > 0)
                    {
                        // An image argument is treated like a PDF argument: an empty name after
                        // unquoting stops the program before anything is saved.
                        pdfMerge.AppendImageFile(imageFile);
                    }
                    else
                    {
                        Console.WriteLine("Invalid image file name.");
                        InvalidArguments();
                        return;
                    }
                }
            }
            // end of parsing arguments

            // merge all previously appended files and save the merged PDF to file            
            pdfMerge.SaveMergedPDFToFile(outputFile);
        }

        /// <summary>
        /// Removes quotes from quoted string if any
        /// </summary>
        public static string RemoveQuotes(string quotedString)
        {
            // Only one quote is removed from each end, and each end is checked on its own.
            string unquotedString = quotedString;

            // remove quotes if the file path was double quoted
            if (unquotedString.StartsWith("\""))
            {
                // A lone leading quote is dropped even without a closing one, e.g. "\"a.pdf" gives
                // "a.pdf"; an input of just one quote becomes empty, and the end check then finds
                // nothing to remove.
                unquotedString = unquotedString.Substring(1, unquotedString.Length - 1);
            }
            if (unquotedString.EndsWith("\""))
            {
                unquotedString = unquotedString.Substring(0, unquotedString.Length - 1);
            }

            return unquotedString;
        }

        private static void InvalidArguments()
        {
            // Callers return right after this, so showing usage always ends the run without
            // writing a file.
            Console.WriteLine(@"Usage: mergepdf.exe {[/pdf:pdf_file] | [/emptypage] | [/image:img_file]}+ [/pagesize:(A4|A3|A2|A1|A0)] [/compression:(NoCompression|Normal|Best)] [/orientation:(Portrait|Landscape)] /out:out_file");
            Console.WriteLine(string.Format("You can specify pdf files and image files in any order."));
            Console.WriteLine(string.Format("Example: mergepdf.exe /pdf:\"C:\\Report.pdf\" /emptypage /image:\"C:\\Image.Jpeg\" /out:MergedDocument.pdf"));
        }
    }
}
