/*
 * Shows a window of scrollable content with a close button, applying mouse wheel input directly to
 * its scroll viewer.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrayerWidget
{
    public partial class FridayDeedsWindow : Window
    {
        public FridayDeedsWindow()
        {
            InitializeComponent();
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (scrollViewer != null)
            {
                // Moves by a third of the wheel delta, so one standard notch of 120 scrolls 40
                // units, and handling the event replaces the viewer's own scroll step.
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - (e.Delta / 3.0));
                e.Handled = true;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
