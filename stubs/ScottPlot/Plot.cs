// Stand-in for the ScottPlot 4 calls that Program.cs makes; ScottPlot 4 is not served here, so each
// call hands the drawing on to ScottPlot 5.
extern alias ScottPlot5;

using Plot5 = ScottPlot5::ScottPlot.Plot;

namespace ScottPlot
{
    /// <summary>
    /// Marker shapes that Program.cs asks for.
    /// </summary>
    public enum MarkerShape
    {
        filledCircle
    }

    /// <summary>
    /// Line styles that Program.cs asks for.
    /// </summary>
    public enum LineStyle
    {
        Solid
    }

    /// <summary>
    /// A chart of a fixed size in pixels, saved as a PNG file.
    /// </summary>
    public class Plot
    {
        private readonly Plot5 plot = new Plot5();
        private readonly int width;
        private readonly int height;

        public Plot(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Adds one series of points; each series takes the next colour of the palette.
        /// </summary>
        public void AddScatter(double[] xs, double[] ys, float markerSize, float lineWidth,
            MarkerShape markerShape, LineStyle lineStyle, string label)
        {
            var scatter = plot.Add.Scatter(xs, ys);
            scatter.MarkerSize = markerSize;
            scatter.LineWidth = lineWidth;
            // Each enum holds only the value that Program.cs uses.
            scatter.MarkerShape = ScottPlot5::ScottPlot.MarkerShape.FilledCircle;
            scatter.LinePattern = ScottPlot5::ScottPlot.LinePattern.Solid;
            scatter.LegendText = label;
        }

        public void Title(string text) => plot.Title(text);

        public void XLabel(string text) => plot.XLabel(text);

        public void YLabel(string text) => plot.YLabel(text);

        public void Legend() => plot.ShowLegend();

        public void SaveFig(string path) => plot.SavePng(path, width, height);
    }
}
