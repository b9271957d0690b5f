using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EngineCommon.Views
{
    /// <summary>
    /// Keeps a log scrolled to its end as it grows.
    /// </summary>
    public static class SegmentAutoScroll
    {
        public static void setupView(ScrollViewer scrollViewer, Dispatcher dispatcher)
        {
            scrollViewer.ScrollChanged += (sender, e) =>
            {
                if (e.ExtentHeightChange > 0)
                    dispatcher.BeginInvoke(new Action(scrollViewer.ScrollToEnd));
            };
        }
    }
}
