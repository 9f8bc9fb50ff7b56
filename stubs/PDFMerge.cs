// Stand-in for the outside, paid PDF merge library that src/Program.cs imports.
// It holds only the members that the program calls and hands the PDF work to PdfSharpCore.
using System;

using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace Winnovative.PDFMerge
{
    public enum PdfPageSize { A4, A3, A2, A1, A0 }

    public enum PDFCompressionLevel { NoCompression, Normal, Best }

    public enum PDFPageOrientation { Portrait, Landscape }

    public class PdfDocumentOptions
    {
        public PDFCompressionLevel PdfCompressionLevel { get; set; }
        public PdfPageSize PdfPageSize { get; set; }
        public PDFPageOrientation PdfPageOrientation { get; set; }
    }

    public class PDFMerge
    {
        private readonly PdfDocumentOptions options;
        private readonly PdfDocument document = new PdfDocument();

        public PDFMerge(PdfDocumentOptions options)
        {
            this.options = options;
        }

        // This stand-in can't check keys: every key counts as unregistered.
        public string LicenseKey { get; set; }

        public void AppendPDFFile(string pdfFile)
        {
            using (PdfDocument source = PdfReader.Open(pdfFile, PdfDocumentOpenMode.Import))
            {
                foreach (PdfPage page in source.Pages)
                {
                    document.AddPage(page);
                }
            }
        }

        public void AppendEmptyPage()
        {
            AddNewPage();
        }

        public void AppendImageFile(string imageFile)
        {
            PdfPage page = AddNewPage();
            using (XImage image = XImage.FromFile(imageFile))
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                // scale down to fit the page, keeping the aspect ratio; a smaller image keeps its size
                double scale = Math.Min(1, Math.Min(gfx.PageSize.Width / image.PointWidth, gfx.PageSize.Height / image.PointHeight));
                gfx.DrawImage(image, 0, 0, image.PointWidth * scale, image.PointHeight * scale);
            }
        }

        public void SaveMergedPDFToFile(string outFile)
        {
            // Without a registration key a notification string is inserted on every page.
            XFont font = new XFont("DejaVu Sans", 8, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
            foreach (PdfPage page in document.Pages)
            {
                using (XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
                {
                    gfx.DrawString("Created with an unregistered PDF merge component", font, XBrushes.Red, 10, 12);
                }
            }

            bool compress = options.PdfCompressionLevel != PDFCompressionLevel.NoCompression;
            document.Options.CompressContentStreams = compress;
            document.Options.NoCompression = !compress;
            document.Options.FlateEncodeMode = options.PdfCompressionLevel == PDFCompressionLevel.Best ? PdfFlateEncodeMode.BestCompression : PdfFlateEncodeMode.Default;
            document.Save(outFile);
        }

        private PdfPage AddNewPage()
        {
            PdfPage page = document.AddPage();
            page.Size = (PageSize)Enum.Parse(typeof(PageSize), options.PdfPageSize.ToString());
            page.Orientation = options.PdfPageOrientation == PDFPageOrientation.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
            return page;
        }
    }
}
