// Stand-in for the iText 7 layout package (not served here): only the members the project calls.
// The content is laid out top-down when the document is closed and drawn through PdfSharpCore.

using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.Layout.Splitting;
using PdfSharpCore.Drawing;
using PdfSharpCore.Utils;

namespace iText.Layout
{
    public class Document : IDisposable
    {
        private readonly PdfDocument pdfDocument;
        private readonly PageSize pageSize;
        private readonly List<object> content = new List<object>();
        private bool closed;

        public Document(PdfDocument pdfDoc, PageSize pageSize)
        {
            pdfDocument = pdfDoc;
            this.pageSize = pageSize;
            pdfDoc.CountContentPages = () => new Renderer(pageSize).Layout(content);
        }

        public Document Add(IBlockElement element)
        {
            content.Add(element);
            return this;
        }

        public Document Add(AreaBreak areaBreak)
        {
            content.Add(areaBreak);
            return this;
        }

        /// <summary>Writes the PDF to the writer's stream. As in iText, a document with no content has no pages and fails.</summary>
        public void Close()
        {
            if (closed)
                return;
            closed = true;
            new Renderer(pageSize).Render(content, pdfDocument.AddedPages, pdfDocument.Writer.Stream);
        }

        public void Dispose() => Close();
    }

    internal sealed class Renderer
    {
        private const double PageMargin = 36;
        private const double FontSize = 12;
        private const double LineHeight = FontSize * 1.35;
        private static readonly string FontFamily =
            new[] { "Arial", "Helvetica", "Liberation Sans", "DejaVu Sans" }.FirstOrDefault(name =>
                new FontResolver { NullIfFontNotFound = true }.ResolveTypeface(name, false, false) != null) ?? "Arial";

        private readonly PdfSharpCore.Pdf.PdfDocument pdf = new PdfSharpCore.Pdf.PdfDocument();
        private readonly PageSize pageSize;
        private XGraphics graphics;
        private double y;

        internal Renderer(PageSize pageSize) => this.pageSize = pageSize;

        private double ContentWidth => pageSize.Width - 2 * PageMargin;
        private double PageBottom => pageSize.Height - PageMargin;

        internal void Render(List<object> content, int addedPages, Stream stream)
        {
            Layout(content);
            for (var i = 0; i < addedPages; i++)
                NewPage();
            graphics?.Dispose();
            pdf.Save(stream, false);
        }

        /// <summary>Lays the content out on new pages and gives their count.</summary>
        internal int Layout(List<object> content)
        {
            foreach (var element in content)
            {
                if (element is AreaBreak)
                {
                    if (graphics == null)
                        NewPage();
                    NewPage();
                    continue;
                }
                if (graphics == null)
                    NewPage();
                if (element is Table table)
                    RenderTable(table);
                else if (element is Paragraph paragraph)
                {
                    var height = LayoutParagraph(paragraph, PageMargin, 0, ContentWidth, false);
                    BreakPageIfNeeded(height);
                    y += LayoutParagraph(paragraph, PageMargin, y, ContentWidth, true);
                }
            }
            return pdf.PageCount;
        }

        private void NewPage()
        {
            graphics?.Dispose();
            var page = pdf.AddPage();
            page.Width = XUnit.FromPoint(pageSize.Width);
            page.Height = XUnit.FromPoint(pageSize.Height);
            graphics = XGraphics.FromPdfPage(page);
            y = PageMargin;
        }

        /// <summary>Starts a new page when the next block does not fit, unless the page is still empty.</summary>
        private void BreakPageIfNeeded(double height)
        {
            if (y + height > PageBottom && y > PageMargin)
                NewPage();
        }

        private static double Number(IPropertySource element, string key) => Convert.ToDouble(element.Get(key) ?? 0f);

        /// <summary>Measures (draw false) or draws a paragraph at the given top; returns its height with margins.</summary>
        private double LayoutParagraph(Paragraph paragraph, double x, double top, double width, bool draw)
        {
            IPropertySource source = paragraph;
            var font = new XFont(FontFamily, FontSize, source.Get("bold") is true ? XFontStyle.Bold : XFontStyle.Regular);
            var padding = Number(source, "padding");
            var textWidth = width - 2 * padding;
            var lines = LineSplitter.Split(paragraph.Text, text => graphics.MeasureString(text, font).Width, textWidth);
            var boxTop = top + Number(source, "margin-top");
            var boxHeight = 2 * padding + lines.Count * LineHeight;
            if (draw)
            {
                var alignment = source.Get("align") as TextAlignment? ?? TextAlignment.LEFT;
                for (var i = 0; i < lines.Count; i++)
                {
                    var lineWidth = graphics.MeasureString(lines[i], font).Width;
                    var lineX = x + padding + alignment switch
                    {
                        TextAlignment.CENTER => (textWidth - lineWidth) / 2,
                        TextAlignment.RIGHT => textWidth - lineWidth,
                        _ => 0
                    };
                    graphics.DrawString(lines[i], font, XBrushes.Black, new XPoint(lineX, boxTop + padding + i * LineHeight), XStringFormats.TopLeft);
                }
                DrawBorders(source, x, boxTop, width, boxHeight);
            }
            return Number(source, "margin-top") + boxHeight + Number(source, "margin-bottom");
        }

        /// <summary>Measures or draws a cell; when drawn, its borders take the full row height.</summary>
        private double LayoutCell(Cell cell, double x, double top, double width, double rowHeight, bool draw)
        {
            IPropertySource source = cell;
            var padding = Number(source, "padding");
            var height = padding;
            foreach (var paragraph in cell.Children.OfType<Paragraph>())
                height += LayoutParagraph(paragraph, x + padding, top + height, width - 2 * padding, draw);
            height += padding;
            if (draw)
                DrawBorders(source, x, top, width, Math.Max(height, rowHeight));
            return height;
        }

        private void RenderTable(Table table)
        {
            var columnWidths = table.ColumnPercents.Select(percent => ContentWidth * percent / 100).ToArray();
            var headerRows = Rows(table.HeaderCells, columnWidths.Length);
            var bodyRows = Rows(table.Cells, columnWidths.Length);
            var headerHeight = headerRows.Sum(row => RowHeight(row, columnWidths));

            y += Number(table, "margin-top");
            BreakPageIfNeeded(headerHeight + (bodyRows.Count > 0 ? RowHeight(bodyRows[0], columnWidths) : 0));
            headerRows.ForEach(row => DrawRow(row, columnWidths));
            foreach (var row in bodyRows)
            {
                if (y + RowHeight(row, columnWidths) > PageBottom)
                {
                    NewPage();
                    headerRows.ForEach(header => DrawRow(header, columnWidths));
                }
                DrawRow(row, columnWidths);
            }
            y += Number(table, "margin-bottom");
        }

        /// <summary>Fills rows left to right; a cell spanning several columns takes that many slots.</summary>
        private static List<List<Cell>> Rows(List<Cell> cells, int columnCount)
        {
            var rows = new List<List<Cell>>();
            var used = columnCount;
            foreach (var cell in cells)
            {
                if (used + cell.Colspan > columnCount)
                {
                    rows.Add(new List<Cell>());
                    used = 0;
                }
                rows[^1].Add(cell);
                used += cell.Colspan;
            }
            return rows;
        }

        private double RowHeight(List<Cell> row, double[] columnWidths)
        {
            double height = 0;
            var column = 0;
            foreach (var cell in row)
            {
                height = Math.Max(height, LayoutCell(cell, 0, 0, SpanWidth(columnWidths, column, cell.Colspan), 0, false));
                column += cell.Colspan;
            }
            return height;
        }

        private void DrawRow(List<Cell> row, double[] columnWidths)
        {
            var rowHeight = RowHeight(row, columnWidths);
            var x = PageMargin;
            var column = 0;
            foreach (var cell in row)
            {
                var width = SpanWidth(columnWidths, column, cell.Colspan);
                LayoutCell(cell, x, y, width, rowHeight, true);
                x += width;
                column += cell.Colspan;
            }
            y += rowHeight;
        }

        private static double SpanWidth(double[] columnWidths, int column, int colspan) =>
            columnWidths.Skip(column).Take(colspan).Sum();

        private void DrawBorders(IPropertySource source, double x, double top, double width, double height)
        {
            DrawLine(source.Get("border-top") as Border, x, top, x + width, top);
            DrawLine(source.Get("border-right") as Border, x + width, top, x + width, top + height);
            DrawLine(source.Get("border-bottom") as Border, x, top + height, x + width, top + height);
            DrawLine(source.Get("border-left") as Border, x, top, x, top + height);
        }

        private void DrawLine(Border border, double x1, double y1, double x2, double y2)
        {
            if (border != null)
                graphics.DrawLine(new XPen(XColor.FromArgb(border.Color.Red, border.Color.Green, border.Color.Blue), border.Width), x1, y1, x2, y2);
        }
    }
}
