// Stand-in for the iText 7 kernel package (not served here): only the members the project calls.

namespace iText.Kernel.Pdf
{
    /// <summary>Holds the stream the document is written to when it is closed.</summary>
    public class PdfWriter : IDisposable
    {
        internal Stream Stream { get; }

        public PdfWriter(Stream stream) => Stream = stream;

        public void Dispose() { }
    }

    public class PdfDocument : IDisposable
    {
        internal PdfWriter Writer { get; }

        /// <summary>Lays out the document's content so far and gives its page count; set by the Document.</summary>
        internal Func<int> CountContentPages { get; set; } = () => 0;

        /// <summary>Blank pages added after the content.</summary>
        internal int AddedPages { get; private set; }

        public PdfDocument(PdfWriter writer) => Writer = writer;

        public int GetNumberOfPages() => CountContentPages() + AddedPages;

        public void AddNewPage() => AddedPages++;

        public void Dispose() { }
    }
}

namespace iText.Kernel.Geom
{
    /// <summary>Page size in points (1/72 inch).</summary>
    public class PageSize
    {
        public static readonly PageSize A4 = new PageSize(595, 842);

        internal float Width { get; }
        internal float Height { get; }

        internal PageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }
}

namespace iText.Kernel.Colors
{
    public class Color
    {
        internal byte Red { get; }
        internal byte Green { get; }
        internal byte Blue { get; }

        internal Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }
    }

    public class ColorConstants
    {
        public static readonly Color BLACK = new Color(0, 0, 0);
    }
}
