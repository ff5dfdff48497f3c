/*
 * Shows a loading overlay on top of a window whose content is a Grid: a half-transparent dark
 * layer spanning every row and column, with a white card holding a spinning icon and a message. A
 * single shared instance tracks whether the overlay is up, so Show and Hide must be paired on the
 * same window. A second Show before Hide does nothing, even with a new message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace VPN.common
{
    public class LoadingHelper
    {
        private static readonly Lazy<LoadingHelper> _instance = new Lazy<LoadingHelper>(() => new LoadingHelper());

        public static LoadingHelper Instance => _instance.Value;

        private Grid? _gridLoading;
        private System.Windows.Controls.Image? _imgLoading;
        private Label? _labLoading;
        private bool _isVisible;

        private LoadingHelper()
        {
            _isVisible = false;
        }

        public void Show(Window parentWindow, string message = "Logging in")
        {
            if (_isVisible)
                return;

            // A background makes the whole layer hit-testable, so clicks no longer reach the
            // controls beneath it while it is shown.
            _gridLoading = new Grid
            {
                Background = new SolidColorBrush(Color.FromArgb(127, 0, 0, 0)),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            // Draws the layer above sibling children with a lower z-index.
            Panel.SetZIndex(_gridLoading, 999);

            // If the content is not a Grid, the overlay is built but never attached, yet the
            // helper still counts as visible until Hide.
            if (parentWindow.Content is Grid parentGrid)
            {
                // ✅ 覆盖整个父窗口的所有行和列
                int rowCount = parentGrid.RowDefinitions.Count;
                int colCount = parentGrid.ColumnDefinitions.Count;

                if (rowCount > 0)
                    Grid.SetRowSpan(_gridLoading, rowCount);

                if (colCount > 0)
                    Grid.SetColumnSpan(_gridLoading, colCount);

                // ✅ 仅添加一次到父 Grid，而不是每行都加
                parentGrid.Children.Add(_gridLoading);
            }

            var border = new Border
            {
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Width = 160,
                Height = 120,
                Background = Brushes.White,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            var stackPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            _imgLoading = new System.Windows.Controls.Image
            {
                Width = 40,
                Height = 40,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            _imgLoading.Source = new BitmapImage(new Uri("pack://application:,,,/image/ic_loading.png"));
            // Rotating about the centre (0.5, 0.5) keeps the icon spinning in place instead of
            // swinging around its top-left corner.
            _imgLoading.RenderTransformOrigin = new Point(0.5, 0.5);

            _labLoading = new Label
            {
                Content = message,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new System.Windows.Media.FontFamily("Microsoft YaHei"),
                FontSize = 14,
                IsHitTestVisible = false
            };

            stackPanel.Children.Add(_imgLoading);
            stackPanel.Children.Add(_labLoading);

            border.Child = stackPanel;
            _gridLoading.Children.Add(border);

            StartRotation();

            _gridLoading.Visibility = Visibility.Visible;
            _isVisible = true;
        }

        public void Hide(Window parentWindow)
        {
            if (!_isVisible)
                return;

            // Only the Grid layer is removed; its card and icon go with it, and the next Show
            // builds fresh elements.
            if (parentWindow.Content is Grid grid && _gridLoading != null)
            {
                grid.Children.Remove(_gridLoading); // ✅ 只移除一次
            }

            _isVisible = false;
            StopRotation();
        }

        private void StartRotation()
        {
            if (_imgLoading == null)
                return;

            var rotateTransform = new RotateTransform();
            _imgLoading.RenderTransform = rotateTransform;

            // One full turn per second, repeating until StopRotation clears it.
            var animation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromSeconds(1),
                RepeatBehavior = RepeatBehavior.Forever // 一直循环旋转
            };

            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);
        }

        private void StopRotation()
        {
            if (_imgLoading == null)
                return;

            (_imgLoading.RenderTransform as RotateTransform)?.BeginAnimation(RotateTransform.AngleProperty, null);
            // Passing null to BeginAnimation above removes the running animation; the transform is
            // then dropped so the icon rests at zero angle.
            _imgLoading.RenderTransform = null;
        }
    }
}
