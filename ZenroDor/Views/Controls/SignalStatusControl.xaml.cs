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
            var signal = signalValue >= 0.75 ? 1 : signalValue;
            // DefaultBrush
            var defaultSolidColorBrush = new SolidColorBrush { Color = PassiveColor };

            // Signal brush
            var as1 = ColorHelper.ToHSV(ActiveColor1);
            var as2 = ColorHelper.ToHSV(ActiveColor2);
            var holdHSV = HSV.RGBFromHSV(
                Math.Min(as1.H, as2.H) + signal * Math.Abs(as1.H - as2.H),
                Math.Min(as1.S, as2.S) + signal * Math.Abs(as1.S - as2.S),
                as2.V
            );
            var ac = holdHSV.Color();

            var signalStyleSolidColorBrush = new SolidColorBrush
            {
                Color = ac
            };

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
