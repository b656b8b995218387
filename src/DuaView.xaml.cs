/*
 * Shows a list of supplications, each either a bundled image or text loaded from a JSON file, and
 * displays the selected one in an image panel or a scrollable text panel. The constructor loads
 * the data into the list and wires control-wide mouse handlers that let a left-button drag scroll
 * the list or the text vertically. Selecting an item swaps which panel is visible. Image items
 * support wheel and button zoom and, once zoomed past 1x, drag panning through shared scale and
 * translate transforms. A search box refilters the list from the master list kept in _allDuas.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Text.Json;
using System.Windows.Controls;


namespace PrayerWidget
{
    public partial class DuaView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Zoom steps are added to the scale, not multiplied: from 1.0, five wheel notches forward
        /// give 2.0, and the result is always clamped to the 0.5 to 10.0 range.
        /// </summary>
        private const double ZoomStep = 0.2;
        private const double MinZoom = 0.5;
        private const double MaxZoom = 10.0;

        /// <summary>
        /// Last pointer position relative to ImageContainer during an image drag; each move adds
        /// only the change since this point to the translation.
        /// </summary>
        private Point _lastMousePosition;
        private bool _isDraggingImage = false;

        // Mouse drag panning for the list and the text content
        private bool _isPanning = false;
        /// <summary>
        /// The start point and offset are captured on button down, and every move scrolls to the
        /// start offset minus the total vertical travel, so the content tracks the pointer rather
        /// than summing small steps.
        /// </summary>
        private Point _panStartPoint;
        private double _panStartOffset;
        /// <summary>
        /// The scroll viewer being panned; it is null outside a pan, so moves do nothing then.
        /// </summary>
        private ScrollViewer? _activePanScrollViewer;

        public DuaView()
        {
            InitializeComponent();
            // Data must load after InitializeComponent because LoadDuas writes to named controls.
            LoadDuas();

            // These handlers sit on the whole control, so they receive bubbled button events from
            // the list and the text area; a position test decides which one to pan.
            this.MouseLeftButtonDown += DuaView_MouseLeftButtonDown;
            this.MouseMove += DuaView_MouseMove;
            this.MouseLeftButtonUp += DuaView_MouseLeftButtonUp;
        }

        #region Pan / Drag Events
        private void DuaView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ScrollViewer? targetScrollViewer = null;

            // The list is checked first; its ScrollViewer lives inside the ListBox template, so it
            // is found by walking the visual tree.
            if (IsMouseOverElement(DuasListBox))
            {
                targetScrollViewer = FindVisualChild<ScrollViewer>(DuasListBox);
            }
            else if (IsMouseOverElement(TextContentScrollViewer))
            {
                targetScrollViewer = TextContentScrollViewer;
            }

            // A press outside both areas leaves panning off, so image drags and buttons are
            // unaffected.
            if (targetScrollViewer != null)
            {
                _isPanning = true;
                _activePanScrollViewer = targetScrollViewer;
                _panStartPoint = e.GetPosition(this);
                _panStartOffset = targetScrollViewer.VerticalOffset;
            }
        }

        private void DuaView_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isPanning && _activePanScrollViewer != null && e.LeftButton == MouseButtonState.Pressed)
            {
                Point currentPoint = e.GetPosition(this);
                double diffY = currentPoint.Y - _panStartPoint.Y;
                // A 5-pixel dead zone keeps ordinary clicks from scrolling, so list selection
                // still works; with a start offset of 100 and the pointer 40 px lower, the offset
                // becomes 60.
                if (Math.Abs(diffY) > 5.0)
                {
                    _activePanScrollViewer.ScrollToVerticalOffset(_panStartOffset - diffY);
                    // Capture is taken only once movement passes the dead zone, so moves keep
                    // arriving after the pointer leaves the control, and marking the event handled
                    // stops children reacting to the drag.
                    if (!this.IsMouseCaptured) this.CaptureMouse();
                    e.Handled = true;
                }
            }
        }

        private void DuaView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isPanning)
            {
                // Capture is released only if this control took it, which happens only when the
                // drag passed the dead zone.
                _isPanning = false;
                if (this.IsMouseCaptured)
                    this.ReleaseMouseCapture();
                _activePanScrollViewer = null;
            }
        }

        /// <summary>
        /// Compares the pointer position, in the element's own coordinates, with its rendered size;
        /// points on the edges count as inside.
        /// </summary>
        private bool IsMouseOverElement(FrameworkElement element)
        {
            if (element == null) return false;
            Point mousePos = Mouse.GetPosition(element);
            return mousePos.X >= 0 && mousePos.Y >= 0
                   && mousePos.X <= element.ActualWidth && mousePos.Y <= element.ActualHeight;
        }

        private static T? FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Depth first: the first descendant of type T, or null when there is none.
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T found) return found;
                var inner = FindVisualChild<T>(child);
                if (inner != null) return inner;
            }
            return null;
        }
        #endregion

        #region Data Loading
        /// <summary>
        /// Resolves doa.json.
        /// Search order:
        ///   1. Next to exe (same folder as the executable)
        ///   2. Data/ subfolder next to exe
        ///   3. Walk up the directory tree checking the file, Data/ and PrayerWidget/Data/ at each level
        /// Returns the Data/ path next to the exe if none found.
        /// </summary>
        private static string GetDoaPath()
        {
            const string fileName = "doa.json";

            string baseDir = AppDomain.CurrentDomain.BaseDirectory;

            // Direct location (next to exe)
            string directPath = Path.Combine(baseDir, fileName);
            if (File.Exists(directPath)) return directPath;

            // Data/ subfolder (next to exe)
            string dataSubPath = Path.Combine(baseDir, "Data", fileName);
            if (File.Exists(dataSubPath)) return dataSubPath;

            // Walk up directory tree (covers dev builds)
            string? searchDir = baseDir;
            // Each pass checks three locations at one level and then moves to the parent, stopping
            // at the filesystem root, where GetParent returns null.
            while (!string.IsNullOrEmpty(searchDir))
            {
                // Direct check at this level
                string searchPath = Path.Combine(searchDir, fileName);
                if (File.Exists(searchPath)) return searchPath;

                // Data/ subfolder at this level
                string searchDataPath = Path.Combine(searchDir, "Data", fileName);
                if (File.Exists(searchDataPath)) return searchDataPath;

                // PrayerWidget project folder at this level
                string projectDataPath = Path.Combine(searchDir, "PrayerWidget", "Data", fileName);
                if (File.Exists(projectDataPath)) return projectDataPath;

                DirectoryInfo? parent = Directory.GetParent(searchDir);
                if (parent == null) break;
                searchDir = parent.FullName;
            }

            // Nothing found anywhere — return fallback (missing file will be skipped by LoadDuas)
            return dataSubPath;
        }

        /// <summary>
        /// Resolved once per instance by the field initializer, which runs before the constructor
        /// body, so LoadDuas already sees the path.
        /// </summary>
        private readonly string _doaPath = GetDoaPath();

        /// <summary>
        /// Master list holding the image items first, then the text items; searches filter from it
        /// and never change it.
        /// </summary>
        private List<DuaItem> _allDuas = new List<DuaItem>();

        /// <summary>
        /// Builds the master list and the default view. Any exception while reading or parsing,
        /// such as malformed JSON, is shown in an error box and leaves _allDuas as the empty list
        /// it started as.
        /// </summary>
        private void LoadDuas()
        {
            try
            {
                // Hardcoded image duas
                var imageDuas = new List<DuaItem>
                {
                    new DuaItem
                    {
                        // For image items only title, IsImage and ImagePath are set here.
                        title = "وضو",
                        IsImage = true,
                        ImagePath = @"Assets/dua1.jpg"
                    },
                    new DuaItem
                    {
                        title = "ماه مبارک رمضان",
                        IsImage = true,
                        ImagePath = @"Assets/dua2.jpg"
                    }
                };

                // Load text duas from JSON, tolerates missing/empty file
                List<DuaItem> textDuas = new List<DuaItem>();
                if (File.Exists(_doaPath))
                {
                    string json = File.ReadAllText(_doaPath);
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        // Lenient options: property names match regardless of case, and trailing
                        // commas and comments in the file are accepted.
                        JsonSerializerOptions options = new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true,
                            AllowTrailingCommas = true,
                            ReadCommentHandling = JsonCommentHandling.Skip
                        };
                        // A JSON null literal deserializes to null, which becomes an empty list.
                        textDuas = JsonSerializer.Deserialize<List<DuaItem>>(json, options)
                                   ?? new List<DuaItem>();
                    }
                }
                // If file is missing or empty: app still starts normally with only the 2 hardcoded images

                // Merge hardcoded images + loaded text duas into master list
                _allDuas = imageDuas.Concat(textDuas).ToList();

                // The master list itself is bound; the search handler later swaps in filtered
                // copies.
                DuasListBox.ItemsSource = _allDuas;

                // Default screen
                DuaTitleText.Text = "لطفاً یک دعا را انتخاب کنید";
                // The text panel is shown with a prompt title until an item is selected.
                ImageContentGrid.Visibility = Visibility.Collapsed;
                TextContentScrollViewer.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطا در بارگذاری دعاها:\n" + ex.Message, "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region UI Events
        private void DuasListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A cleared selection, which occurs when filtering removes the selected item, leaves
            // the current panel as it is.
            if (DuasListBox.SelectedItem is DuaItem selectedDua)
            {
                if (selectedDua.IsImage)
                {
                    TextContentScrollViewer.Visibility = Visibility.Collapsed;
                    ImageContentGrid.Visibility = Visibility.Visible;
                    ImageTitleText.Text = selectedDua.title;

                    // Each newly shown image starts unzoomed and unshifted, undoing any zoom left
                    // from the previous image.
                    ResetImageTransform();

                    try
                    {
                        // Resolve asset path: file next to exe, otherwise pack resource
                        string resolvedPath = Path.Combine(
                            AppDomain.CurrentDomain.BaseDirectory,
                            selectedDua.ImagePath
                        );

                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        // A file beside the executable takes precedence; otherwise the same
                        // relative path is tried as a pack resource of the application.
                        bitmap.UriSource = File.Exists(resolvedPath)
                            ? new Uri(resolvedPath, UriKind.Absolute)
                            : new Uri($"pack://application:,,,/{selectedDua.ImagePath}", UriKind.Absolute);
                        // OnLoad reads the whole image during EndInit, so a missing resource
                        // throws inside this try and the file is not held open afterwards.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.EndInit();
                        DuaImage.Source = bitmap;
                    }
                    catch
                    {
                        // On failure the previous image source stays in place.
                        MessageBox.Show($"عکس {selectedDua.ImagePath} پیدا نشد.", "خطا در بارگذاری عکس", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    ImageContentGrid.Visibility = Visibility.Collapsed;
                    TextContentScrollViewer.Visibility = Visibility.Visible;

                    DuaTitleText.Text = selectedDua.title;
                    DuaArabicText.Text = selectedDua.arabic_text;

                    // A missing translation is shown as empty text.
                    DuaPersianText.Text = selectedDua.persian_text ?? "";

                    // Each newly shown text starts at the top instead of keeping the previous
                    // item's scroll position.
                    TextContentScrollViewer.ScrollToTop();
                }
            }
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e) => ApplyZoom(ZoomStep);

        private void ZoomOut_Click(object sender, RoutedEventArgs e) => ApplyZoom(-ZoomStep);

        private void ResetZoom_Click(object sender, RoutedEventArgs e) => ResetImageTransform();

        /// <summary>
        /// Adds delta to the current horizontal scale and applies the clamped result to both axes,
        /// keeping the aspect ratio; for example 9.9 + 0.2 becomes 10.0, and 0.6 - 0.2 is raised to
        /// 0.5.
        /// </summary>
        private void ApplyZoom(double delta)
        {
            double newScale = ImageScale.ScaleX + delta;
            newScale = Math.Max(MinZoom, Math.Min(MaxZoom, newScale));

            ImageScale.ScaleX = newScale;
            ImageScale.ScaleY = newScale;

            // At or below actual size any pan offset is dropped, in line with dragging being
            // allowed only above 1x.
            if (newScale <= 1.0)
            {
                ImageTranslate.X = 0;
                ImageTranslate.Y = 0;
            }
        }

        private void ResetImageTransform()
        {
            ImageScale.ScaleX = 1.0;
            ImageScale.ScaleY = 1.0;
            ImageTranslate.X = 0;
            ImageTranslate.Y = 0;
        }

        private void ImageContainer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Handling the wheel here keeps it from reaching an outer scroll viewer.
            e.Handled = true;
            // Positive delta = scroll forward/up = Zoom In, Negative = scroll backward = Zoom Out
            double delta = e.Delta > 0 ? ZoomStep : -ZoomStep;
            ApplyZoom(delta);
        }

        private void ImageContainer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only while zoomed in past 1x.
            if (ImageScale.ScaleX > 1.0)
            {
                _isDraggingImage = true;
                _lastMousePosition = e.GetPosition(ImageContainer);
                // Capture keeps move events coming when the pointer leaves the container mid-drag.
                ImageContainer.CaptureMouse();
            }
        }

        private void ImageContainer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isDraggingImage = false;
            ImageContainer.ReleaseMouseCapture();
        }

        private void ImageContainer_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDraggingImage)
            {
                Point currentPosition = e.GetPosition(ImageContainer);
                // The translation grows by each move's change in position, so the image follows
                // the pointer one-to-one in container coordinates.
                Vector diff = currentPosition - _lastMousePosition;

                ImageTranslate.X += diff.X;
                ImageTranslate.Y += diff.Y;

                _lastMousePosition = currentPosition;
            }
        }

        /// <summary>
        /// Refilters on each keystroke with a case-insensitive substring match on title,
        /// translation and Arabic text; an empty or whitespace-only query restores the full list.
        /// </summary>
        private void SearchTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (_allDuas == null) return;

            string searchText = (SearchTextBox.Text ?? "").Trim();
            // The selection is read before ItemsSource changes, because replacing the source
            // clears it.
            DuaItem? currentSelected = DuasListBox.SelectedItem as DuaItem;

            if (string.IsNullOrEmpty(searchText))
            {
                DuasListBox.ItemsSource = _allDuas;
            }
            else
            {
                var filtered = _allDuas.Where(d =>
                    ((d.title ?? "").Contains(searchText, StringComparison.OrdinalIgnoreCase)) ||
                    ((d.persian_text ?? "").Contains(searchText, StringComparison.OrdinalIgnoreCase)) ||
                    ((d.arabic_text ?? "").Contains(searchText, StringComparison.OrdinalIgnoreCase))
                ).ToList();
                DuasListBox.ItemsSource = filtered;
            }

            // The previous selection is restored when it survived the filter; Contains uses the
            // item's equality, and the filtered list holds the same instances taken from _allDuas.
            if (currentSelected != null)
            {
                var currentList = DuasListBox.ItemsSource as IEnumerable<DuaItem>;
                if (currentList != null && currentList.Contains(currentSelected))
                {
                    DuasListBox.SelectedItem = currentSelected;
                }
            }
        }
        #endregion
    }
}
