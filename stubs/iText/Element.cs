// Stand-in for the iText 7 layout package (not served here): only the members the project calls.

using iText.Kernel.Colors;
using iText.Layout.Borders;
using iText.Layout.Properties;

namespace iText.Layout
{
    /// <summary>Looks a property up on the element, then its styles, then (for inherited ones) its parent.</summary>
    internal interface IPropertySource
    {
        IPropertySource Parent { get; set; }
        object Get(string key);
    }

    public abstract class ElementPropertyContainer<T> : IPropertySource where T : ElementPropertyContainer<T>
    {
        internal static readonly string[] BorderSides = { "border-top", "border-right", "border-bottom", "border-left" };
        private static readonly string[] InheritedKeys = { "bold", "align" };

        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        internal readonly List<Style> Styles = new List<Style>();

        IPropertySource IPropertySource.Parent { get; set; }

        internal T Set(string key, object value)
        {
            properties[key] = value;
            return (T)this;
        }

        public T SetBold() => Set("bold", true);

        public T SetTextAlignment(TextAlignment alignment) => Set("align", alignment);

        public T SetBorder(Border border)
        {
            foreach (var side in BorderSides)
                properties[side] = border;
            return (T)this;
        }

        public T SetBorderBottom(Border border) => Set("border-bottom", border);

        object IPropertySource.Get(string key)
        {
            if (properties.TryGetValue(key, out var value))
                return value;
            foreach (var style in Styles)
                if (style.properties.TryGetValue(key, out value))
                    return value;
            var parent = ((IPropertySource)this).Parent;
            return parent != null && InheritedKeys.Contains(key) ? parent.Get(key) : Default(key);
        }

        internal virtual object Default(string key) => null;
    }

    public class Style : ElementPropertyContainer<Style> { }
}

namespace iText.Layout.Element
{
    public interface IBlockElement { }

    public abstract class BlockElement<T> : ElementPropertyContainer<T>, IBlockElement where T : BlockElement<T>
    {
        public T AddStyle(Style style)
        {
            Styles.Add(style);
            return (T)this;
        }

        public T SetMarginTop(float value) => Set("margin-top", value);

        public T SetMarginBottom(float value) => Set("margin-bottom", value);

        public T SetPadding(float value) => Set("padding", value);
    }

    public class Paragraph : BlockElement<Paragraph>
    {
        internal string Text { get; }

        public Paragraph() : this(string.Empty) { }

        public Paragraph(string text) => Text = text ?? string.Empty;

        // iText gives a paragraph 4 points of space above and below.
        internal override object Default(string key) => key is "margin-top" or "margin-bottom" ? 4f : null;
    }

    public class Cell : BlockElement<Cell>
    {
        internal int Colspan { get; }
        internal List<IBlockElement> Children { get; } = new List<IBlockElement>();

        public Cell() : this(1, 1) { }

        /// <summary>Rows are laid out one at a time, so a rowspan above 1 is drawn as 1.</summary>
        public Cell(int rowspan, int colspan) => Colspan = Math.Max(1, colspan);

        public Cell Add(IBlockElement element)
        {
            Children.Add(element);
            ((IPropertySource)element).Parent = this;
            return this;
        }

        // iText gives a cell 2 points of padding and a thin black border.
        internal override object Default(string key) =>
            key == "padding" ? 2f : BorderSides.Contains(key) ? new SolidBorder(ColorConstants.BLACK, 0.5f) : null;
    }

    public class Table : BlockElement<Table>
    {
        internal float[] ColumnPercents { get; }
        internal List<Cell> HeaderCells { get; } = new List<Cell>();
        internal List<Cell> Cells { get; } = new List<Cell>();

        public Table(UnitValue[] columnWidths) => ColumnPercents = columnWidths.Select(width => width.Value).ToArray();

        /// <summary>Header rows are repeated at the top of every page the table runs onto.</summary>
        public Table AddHeaderCell(Cell cell)
        {
            HeaderCells.Add(cell);
            ((IPropertySource)cell).Parent = this;
            return this;
        }

        public Table AddCell(Cell cell)
        {
            Cells.Add(cell);
            ((IPropertySource)cell).Parent = this;
            return this;
        }
    }

    public class AreaBreak
    {
        internal AreaBreakType Type { get; }

        public AreaBreak(AreaBreakType areaBreakType) => Type = areaBreakType;
    }
}
