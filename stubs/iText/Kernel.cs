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

        public PdfDocument(PdfWriter writer) => Writer = writer;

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
