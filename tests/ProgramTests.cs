/*
 * Runs the mergepdf program end to end by invoking its entry point with argument arrays, capturing
 * what it prints, and inspecting the PDFs it writes through PdfSharpCore. xUnit makes a new
 * instance per test, so each test gets its own temporary directory from the field initializer,
 * which Dispose deletes afterwards. Helpers write PNG inputs with ImageSharp, read page sizes as
 * whole points, and decode page content streams to search for drawn text and image operators.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace MergePDFDemo.Tests
{
    // The tests share Console, so they stay in one class and run one after another.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Created once per test instance and removed recursively in Dispose, so files from one
        /// test never reach another.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("mergepdf").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private string PathOf(string name) => Path.Combine(dir, name);

        // Runs the program's own entry point and returns what it printed.
        private static string Run(params string[] args)
        {
            // The previous writer is restored in finally, so an exception thrown by the program
            // does not leave later tests printing into a discarded StringWriter.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Main receives the whole args array as its single parameter; an exception it
                // throws reaches the test wrapped in a TargetInvocationException and fails it.
                Assembly.Load("mergepdf").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static PdfPage[] Pages(string file) => PdfReader.Open(file, PdfDocumentOpenMode.Import).Pages.Cast<PdfPage>().ToArray();

        /// <summary>
        /// The cast truncates fractional points toward zero, so sizes compare as whole numbers.
        /// </summary>
        private static (int, int) Size(PdfPage page) => ((int)page.Width.Point, (int)page.Height.Point);

        /// <summary>
        /// Joins every content stream on the page, read as decompressed bytes in Latin1, so text
        /// operators such as "(...) Tj" can be found whatever compression level the file was saved
        /// with.
        /// </summary>
        private static string Text(PdfPage page) => string.Concat(Enumerable.Range(0, page.Contents.Elements.Count)
            .Select(i => Encoding.Latin1.GetString(page.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue)));

        private string Png(int width, int height)
        {
            // Always the same name, so a second call within one test would overwrite the first
            // image.
            string file = PathOf("image.png");
            using (Image<Rgba32> image = new Image<Rgba32>(width, height, Color.Blue))
            {
                image.SaveAsPng(file);
            }
            return file;
        }

        [Fact]
        public void NoArguments_PrintsUsageAndWritesNoFile()
        {
            Assert.StartsWith("Usage: mergepdf.exe", Run());
            // This checks the current working directory, not the temporary directory.
            Assert.False(File.Exists("MergedDocument.pdf"));
        }

        [Fact]
        public void PdfFiles_AreMergedInOrderKeepingTheirSizes()
        {
            Run("/emptypage", "/pagesize:A3", "/out:" + PathOf("a.pdf"));
            Run("/emptypage", "/emptypage", "/orientation:Landscape", "/out:" + PathOf("b.pdf"));

            Run("/pdf:" + PathOf("a.pdf"), "/pdf:" + PathOf("b.pdf"), "/out:" + PathOf("merged.pdf"));

            // A3 portrait is 842 x 1191 and A4 landscape is 842 x 595; pages follow the order of
            // the /pdf arguments.
            Assert.Equal(new[] { (842, 1191), (842, 595), (842, 595) }, Pages(PathOf("merged.pdf")).Select(Size));
        }

        [Fact]
        public void EmptyPage_IsABlankA4PageByDefaultCarryingTheNotification()
        {
            Run("/emptypage", "/out:" + PathOf("out.pdf"));

            PdfPage page = Pages(PathOf("out.pdf")).Single();
            Assert.Equal((595, 842), Size(page));
            Assert.Contains("(Created with an unregistered PDF merge component) Tj", Text(page));
            // No /XObject resources means no image was drawn; the page holds only the notification
            // text.
            Assert.Null(page.Resources.Elements.GetDictionary("/XObject"));
        }

        [Fact]
        public void Image_IsPlacedOnANewPageScaledDownToFitKeepingItsAspectRatio()
        {
            Run("/image:" + Png(4000, 100), "/out:" + PathOf("out.pdf"));

            PdfPage page = Pages(PathOf("out.pdf")).Single();
            Assert.Equal((595, 842), Size(page));
            Assert.Single(page.Resources.Elements.GetDictionary("/XObject").Elements);
            // 4000 x 100 pixels at 96 dpi is 3000 x 75 points, drawn at the page's width of 595
            Assert.Contains("q 595 0 0 14.875 ", Text(page));
        }

        [Fact]
        public void PageSizeAndOrientation_ShapeNewPagesEvenWhenGivenAfterTheFiles()
        {
            Run("/emptypage", "/image:" + Png(4000, 100), "/out:" + PathOf("out.pdf"), "/pagesize:a3", "/orientation:landscape");

            // Lowercase values are accepted, and the empty page and the image page both come out
            // as A3 landscape, 1191 x 842.
            Assert.All(Pages(PathOf("out.pdf")), page => Assert.Equal((1191, 842), Size(page)));
        }

        [Fact]
        public void NoCompression_WritesALargerFileThanBest()
        {
            Run("/emptypage", "/compression:NoCompression", "/out:" + PathOf("none.pdf"));
            Run("/emptypage", "/compression:Best", "/out:" + PathOf("best.pdf"));

            Assert.True(new FileInfo(PathOf("none.pdf")).Length > new FileInfo(PathOf("best.pdf")).Length);
        }

        [Theory]
        [InlineData("/pagesize:Letter", "Invalid page size.")]
        [InlineData("/compression:Max", "Invalid compression level.")]
        [InlineData("/orientation:Upright", "Invalid page orientation.")]
        [InlineData("/pdf:", "Invalid pdf file name.")]
        [InlineData("/image:\"\"", "Invalid image file name.")]
        public void BadInput_PrintsItsMessageAndUsageAndWritesNoFile(string arg, string message)
        {
            // A valid /emptypage comes first, so the missing output shows that a bad argument
            // stops the program before anything is saved.
            string output = Run("/emptypage", arg, "/out:" + PathOf("out.pdf"));

            Assert.StartsWith(message + Environment.NewLine + "Usage: mergepdf.exe", output);
            Assert.False(File.Exists(PathOf("out.pdf")));
        }

        [Fact]
        public void QuotedPaths_AreUnquoted()
        {
            // The quotes are part of the argument itself, because no shell removes them when the
            // array is passed directly.
            Run("/emptypage", "/out:\"" + PathOf("a b.pdf") + "\"");
            Run("/pdf:\"" + PathOf("a b.pdf") + "\"", "/out:\"" + PathOf("c d.pdf") + "\"");

            Assert.Single(Pages(PathOf("c d.pdf")));
        }
    }
}
