// Stand-in for the DynamicDataDisplay chart library that the program ships beside its exe
// (DynamicDataDisplay.dll). It holds only what the mode windows call: a plotter that draws each
// line graph's points as a line, redraws as points arrive, and fits its view to all points.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Research.DynamicDataDisplay.DataSources;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    /// <summary>
    /// A growing list of points that graphs can watch.
    /// </summary>
    public class ObservableDataSource<T>
    {
        internal readonly ObservableCollection<T> Collection = new ObservableCollection<T>();

        /// <summary>
        /// Appends the item on the dispatcher's thread, so that it may be called from any thread.
        /// </summary>
        public void AppendAsync(Dispatcher dispatcher, T item)
        {
            dispatcher.BeginInvoke(new Action(() => Collection.Add(item)));
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// The chart area. Its line graphs are its children and fill it.
    /// </summary>
    public class ChartPlotter : Grid
    {
        public ChartPlotter()
        {
            Viewport = new Viewport2D(this);
            Background = Brushes.White;
            ClipToBounds = true;
        }

        public Viewport2D Viewport { get; }

        public LineGraph AddLineGraph(ObservableDataSource<Point> source, Color color, double thickness, string description)
        {
            LineGraph graph = new LineGraph { ToolTip = description };
            graph.Attach(source.Collection, new Pen(new SolidColorBrush(color), thickness));
            Children.Add(graph);
            return graph;
        }
    }

    /// <summary>
    /// The data rectangle shown by the plotter.
    /// </summary>
    public class Viewport2D
    {
        private readonly ChartPlotter plotter;
        private bool fit_to_view;
        private Rect visible = new Rect(0, 0, 1, 1);

        internal Viewport2D(ChartPlotter plotter)
        {
            this.plotter = plotter;
        }

        /// <summary>
        /// Worked out when the graphs draw, so that many points arriving at once cost one pass.
        /// </summary>
        internal Rect Visible
        {
            get
            {
                Rect bounds = Rect.Empty;
                foreach (Point p in plotter.Children.OfType<LineGraph>().SelectMany(g => g.Points))
                {
                    bounds.Union(p);
                }
                if (fit_to_view && !bounds.IsEmpty)
                {
                    // A single point or a flat line still gets a height and width to scale by.
                    if (bounds.Width == 0) bounds.Inflate(1, 0);
                    if (bounds.Height == 0) bounds.Inflate(0, 1);
                    visible = bounds;
                }
                return visible;
            }
        }

        /// <summary>
        /// Scales the view so that all points fill the plotter, and keeps doing so as points arrive.
        /// </summary>
        public void FitToView()
        {
            fit_to_view = true;
            Update();
        }

        internal void Update()
        {
            foreach (LineGraph graph in plotter.Children.OfType<LineGraph>())
            {
                graph.InvalidateVisual();
            }
        }
    }

    /// <summary>
    /// Draws its source's points, in the order they arrived, as one line.
    /// </summary>
    public class LineGraph : FrameworkElement
    {
        private Pen pen;

        internal ObservableCollection<Point> Points { get; private set; } = new ObservableCollection<Point>();

        internal void Attach(ObservableCollection<Point> points, Pen line_pen)
        {
            Points = points;
            pen = line_pen;
            Points.CollectionChanged += (sender, e) => (Parent as ChartPlotter)?.Viewport.Update();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            ChartPlotter plotter = Parent as ChartPlotter;
            if (plotter == null || pen == null || Points.Count < 2)
            {
                return;
            }
            Rect view = plotter.Viewport.Visible;
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(To_Screen(Points[0], view), false, false);
                context.PolyLineTo(Points.Skip(1).Select(p => To_Screen(p, view)).ToList(), true, false);
            }
            drawingContext.DrawGeometry(null, pen, geometry);
        }

        private Point To_Screen(Point p, Rect view)
        {
            return new Point((p.X - view.X) / view.Width * ActualWidth,
                             ActualHeight - (p.Y - view.Y) / view.Height * ActualHeight);
        }
    }
}
