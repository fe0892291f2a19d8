/*
 * Panel that splits its final size evenly among its children, stacking equal slices vertically or
 * horizontally according to the Orientation dependency property. Changing Orientation triggers a
 * new arrange pass, so the slices are laid out again.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZenroDor.Views.Controls
{
    class FullStackLayout : Panel
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(FullStackLayout),
            new PropertyMetadata(Orientation.Vertical, OnOrientationChanged));

        /// <summary>
        /// Each child gets the size divided by the child count along the orientation axis and the
        /// full size across it; e.g. a height of 300 with three children stacked vertically gives
        /// slices starting at 0, 100 and 200, each 100 high.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize) {

            double height = finalSize.Height / Children.Count;
            double width = finalSize.Width / Children.Count;

            for (int i = 0; i < Children.Count; i++)
            {
                UIElement child = Children[i];

                if (Orientation == Orientation.Vertical)
                {
                    child.Arrange(new Rect(new Point(0, i * height), new Size(finalSize.Width, height)));
                }
                else if (Orientation == Orientation.Horizontal)
                {
                    child.Arrange(new Rect(new Point(i * width, 0), new Size(width, finalSize.Height)));
                }
            }

            return finalSize;
        }

        /// <summary>
        /// Runs on each Orientation change and asks only for a new arrange pass.
        /// </summary>
        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var that = d as FullStackLayout;

            if (that == null) return;
            
            that.InvalidateArrange();
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
    }
}
