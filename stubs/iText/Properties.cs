// Stand-in for the iText 7 layout package (not served here): only the members the project calls.

using iText.Kernel.Colors;

namespace iText.Layout.Properties
{
    public enum TextAlignment { LEFT, CENTER, RIGHT }

    public enum AreaBreakType { NEXT_PAGE }

    public class UnitValue
    {
        internal float Value { get; }

        private UnitValue(float value) => Value = value;

        /// <summary>Column widths as percentages of the available width, scaled to add up to 100.</summary>
        public static UnitValue[] CreatePercentArray(float[] values)
        {
            var total = values.Sum();
            return values.Select(value => new UnitValue(total > 0 ? value * 100 / total : 100f / values.Length)).ToArray();
        }
    }
}

namespace iText.Layout.Borders
{
    public abstract class Border
    {
        /// <summary>As in iText, "no border" is null.</summary>
        public static readonly Border NO_BORDER = null;

        internal Color Color { get; }
        internal float Width { get; }

        protected Border(Color color, float width)
        {
            Color = color;
            Width = width;
        }
    }

    public class SolidBorder : Border
    {
        public SolidBorder(Color color, float width) : base(color, width) { }
    }
}
