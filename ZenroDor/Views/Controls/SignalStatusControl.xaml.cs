/*
 * Four-bar signal indicator: setting Signal or any of the three colors recomputes every bar
 * background through Update. Lit bars take a color blended between ActiveColor1 and ActiveColor2
 * according to the signal value, and the other bars take PassiveColor. Bar1 to Bar4 come from the
 * control's XAML.
 */
using ZenroDor.Commons.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZenroDor.Views.Controls
{
    public partial class SignalStatusControl : UserControl
    {
        public static readonly DependencyProperty ActiveColor1Property =
            DependencyProperty.Register("ActiveColor1", typeof(Color), typeof(SignalStatusControl),
                new PropertyMetadata(Colors.Green, OnColorChanged));

        public static readonly DependencyProperty ActiveColor2Property =
            DependencyProperty.Register("ActiveColor2", typeof(Color), typeof(SignalStatusControl),
                new PropertyMetadata(Colors.Green, OnColorChanged));

        public static readonly DependencyProperty PassiveColorProperty =
            DependencyProperty.Register("PassiveColor", typeof(Color), typeof(SignalStatusControl),
                new PropertyMetadata(Colors.LightGray, OnColorChanged));


        public static readonly DependencyProperty SignalProperty =
            DependencyProperty.Register("Signal", typeof(double), typeof(SignalStatusControl),
                new PropertyMetadata(0.0, OnSignalChanged));

        public SignalStatusControl() {
            InitializeComponent();
        }

        public Color ActiveColor1 {
            get { return (Color)GetValue(ActiveColor1Property); }
            set { SetValue(ActiveColor1Property, value); }
        }

        public Color ActiveColor2 {
            get { return (Color)GetValue(ActiveColor2Property); }
            set { SetValue(ActiveColor2Property, value); }
        }

        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var that = d as SignalStatusControl;
            if (that == null) return;

            // A color change redraws the bars using the current Signal value.
            that.Update(that.Signal);
        }

        public Color PassiveColor {
            get { return (Color)GetValue(PassiveColorProperty); }
            set { SetValue(PassiveColorProperty, value); }
        }

        private static void OnSignalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var that = d as SignalStatusControl;
            if (that == null) return;

            double signalValue = (double)e.NewValue;

            that.Update(signalValue);
        }

        private void Update(double signalValue) {
            // Values from 0.75 up are raised to 1, so a strong signal uses the far end of the
            // blend; lower values, including negatives, stay as they are.
            var signal = signalValue >= 0.75 ? 1 : signalValue;
            // DefaultBrush
            var defaultSolidColorBrush = new SolidColorBrush { Color = PassiveColor };

            // Signal brush
            var active1 = ColorHelper.ToHSV(ActiveColor1);
            var active2 = ColorHelper.ToHSV(ActiveColor2);
            // Hue and saturation move from the smaller of the two colors' values toward the larger
            // one as the signal goes from 0 to 1, while brightness comes from ActiveColor2 alone;
            // e.g. hues 0 and 120 with a signal of 0.5 give hue 60.
            var signalRgb = HSV.RGBFromHSV(
                Math.Min(active1.H, active2.H) + signal * Math.Abs(active1.H - active2.H),
                Math.Min(active1.S, active2.S) + signal * Math.Abs(active1.S - active2.S),
                active2.V
            );
            var signalColor = signalRgb.Color();

            var signalStyleSolidColorBrush = new SolidColorBrush
            {
                Color = signalColor
            };

            // Any positive signal lights Bar1, and 0.25, 0.5 and 0.75 light Bar2, Bar3 and Bar4;
            // e.g. 0.6 lights three bars, and 0 or less leaves all four passive.
            Bar1.Background = signal > 0 ? signalStyleSolidColorBrush : defaultSolidColorBrush;
            Bar2.Background = signal >= 0.25 ? signalStyleSolidColorBrush : defaultSolidColorBrush;
            Bar3.Background = signal >= 0.50 ? signalStyleSolidColorBrush : defaultSolidColorBrush;
            Bar4.Background = signal >= 0.75 ? signalStyleSolidColorBrush : defaultSolidColorBrush;
        }

        public double Signal {
            get { return (double)GetValue(SignalProperty); }
            set { SetValue(SignalProperty, value); }
        }
   }
}
