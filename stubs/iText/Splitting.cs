// Stand-in for the iText 7 layout package (not served here): the line splitting the stand-in's layout uses.

namespace iText.Layout.Splitting
{
    internal static class LineSplitter
    {
        /// <summary>Breaks text into lines no wider than width, at spaces, or inside a word that is wider than a line.</summary>
        internal static List<string> Split(string text, Func<string, double> measure, double width)
        {
            var lines = new List<string>();
            foreach (var paragraphLine in text.Split('\n'))
            {
                var line = string.Empty;
                foreach (var word in paragraphLine.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (measure(candidate) <= width)
                    {
                        line = candidate;
                        continue;
                    }
                    if (line.Length > 0)
                        lines.Add(line);
                    line = word;
                    while (line.Length > 1 && measure(line) > width)
                    {
                        var fit = line.Length - 1;
                        while (fit > 1 && measure(line[..fit]) > width)
                            fit--;
                        lines.Add(line[..fit]);
                        line = line[fit..];
                    }
                }
                if (line.Length > 0)
                    lines.Add(line);
            }
            return lines;
        }
    }
}
