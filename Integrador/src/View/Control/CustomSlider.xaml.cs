/*
 * Wraps a WPF Slider with step buttons, clickable marker dots and a scaled change event. Scale
 * changes arrive through SetValueOfSlider, SetUpScale and SetDownScale, and every value change
 * goes out through SliderValueChange divided by 100. After the slider loads, Slider_Loaded defers
 * building the dots, which are drawn into the template parts DotsLayer and EdgeDotsLayer and set
 * the slider value directly when clicked. SetValueOfSlider and SetVisible marshal onto the UI
 * thread, so other threads can call them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Integrador.View.Control
{
    public partial class CustomSlider : UserControl
    {
        public event SliderValueChange SliderValueChange;

        /// <summary>
        /// Step for SetUpScale and SetDownScale; the constructor replaces this starting value with
        /// a tenth of the slider's Maximum.
        /// </summary>
        private double baseTick = 10;
        bool _dotsInitialized = false;

        public CustomSlider()
        {
            InitializeComponent();

            // Ten steps span zero to Maximum; with Maximum 100 each step is 10.
            baseTick = this.slider.Maximum / 10;
        }

        public void SetValueOfSlider(double newScale)
        {
            // Invoke blocks until the UI thread has set the value, so the change is applied by the
            // time this returns.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                this.slider.Value = newScale;
            }), DispatcherPriority.Normal);
        }

        public void SetUpScale()
        {
            // Adds one step only when the result stays within Maximum.
            if (this.slider.Value + baseTick <= this.slider.Maximum)
            {
                this.slider.Value += baseTick;
            }
            else
            {
                this.slider.Value += this.slider.Maximum;
            }
        }

        public void SetDownScale()
        {
            // Clamps to Minimum instead of stepping below it; with Minimum 0, value 4 and step 10
            // the value becomes 0.
            if (this.slider.Value - baseTick >= this.slider.Minimum)
            {
                this.slider.Value -= baseTick;
            }
            else
            {
                this.slider.Value = this.slider.Minimum;
            }
        }

        public void SetVisible(bool _)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                // Collapsed, unlike Hidden, also frees the slider's layout space.
                this.slider.Visibility = _ ? Visibility.Visible : Visibility.Collapsed;
            }));
        }

        public void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            var slider = (Slider)sender;

            // Deferred at Loaded priority so the template and ActualHeight are ready when the dots
            // are built.
            slider.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                CriarDots(slider);
                CriarEdgeDots(slider);
                _dotsInitialized = true;
            }), DispatcherPriority.Loaded);
        }

        public void CriarDots(Slider slider)
        {
            // The template must be applied before FindName can return its named parts.
            slider.ApplyTemplate();

            var dotsLayer = slider.Template.FindName("DotsLayer", slider) as UniformGrid;
            if (dotsLayer == null) return;

            dotsLayer.Children.Clear();
            int dots = 4;
            dotsLayer.Columns = dots;

            // Frozen brushes cannot change afterwards and can be shared by all the dots.
            var normalBrush = new SolidColorBrush(Color.FromArgb(0x33, 0, 0, 0));
            normalBrush.Freeze();

            var selectedBrush = new SolidColorBrush(Color.FromRgb(56, 99, 98));
            selectedBrush.Freeze();

            var min = slider.Minimum;
            var max = slider.Maximum;

            // One dot is added per entry, four in all, matching the four grid columns so they sit
            // evenly spaced.
            double[] pontos = { min, min + (max - min) * 1 / 3, min + (max - min) * 2 / 3, max };
            foreach (var ponto in pontos)
            {
                var dot = new System.Windows.Shapes.Ellipse
                {
                    Width = 6,
                    Height = 6,
                    Fill = normalBrush,
                    Cursor = Cursors.Hand,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center
                };

                dot.MouseLeftButtonDown += (_, e) =>
                {
                    var layer = slider.Template.FindName("DotsLayer", slider) as UniformGrid;
                    if (layer == null) return;

                    Point posicao = e.GetPosition(layer);
                    // Maps the click across the layer width to the value range; with range 0 to
                    // 100 and width 200, a click at X 50 gives 0.25 and value 25.
                    double proporcao = posicao.X / layer.ActualWidth;
                    double novoValor = slider.Minimum + proporcao * (slider.Maximum - slider.Minimum);

                    slider.Value = novoValor;
                    // Marking the event handled keeps the underlying slider from processing the
                    // same click.
                    e.Handled = true;
                };

                dotsLayer.Children.Add(dot);
            }
        }

        public void CriarEdgeDots(Slider slider)
        {
            var layer = slider.Template.FindName("EdgeDotsLayer", slider) as Canvas;
            if (layer == null) return;

            layer.Children.Clear();

            var normalBrush = new SolidColorBrush(Color.FromArgb(0x33, 0, 0, 0));
            normalBrush.Freeze();

            var dotSize = 6;
            // Centres the dots vertically; a slider 30 high gives a top of 12.
            var centerY = (slider.ActualHeight - dotSize) / 2;

            var dotLeft = new System.Windows.Shapes.Ellipse
            {
                Width = dotSize,
                Height = dotSize,
                Fill = normalBrush,
                Cursor = Cursors.Hand
            };

            Canvas.SetLeft(dotLeft, 0);
            Canvas.SetTop(dotLeft, centerY);

            dotLeft.MouseLeftButtonDown += (_, e) =>
            {
                slider.Value = slider.Minimum;
                e.Handled = true;
            };

            var dotRight = new System.Windows.Shapes.Ellipse
            {
                Width = dotSize,
                Height = dotSize,
                Fill = normalBrush,
                Cursor = Cursors.Hand
            };

            // SetRight pins this dot to the canvas's right edge, whatever its width.
            Canvas.SetRight(dotRight, 0);
            Canvas.SetTop(dotRight, centerY);

            dotRight.MouseLeftButtonDown += (_, e) =>
            {
                slider.Value = slider.Maximum;
                e.Handled = true;
            };

            layer.Children.Add(dotLeft);
            layer.Children.Add(dotRight);
        }

        public double SnapToTick(Slider slider, double value)
        {
            var tick = slider.TickFrequency;
            // A zero or negative frequency would divide by zero or invert the steps, so the value
            // passes through unchanged.
            if (tick <= 0) return value;

            // Rounds to the nearest tick from Minimum: with Minimum 0 and tick 10, 23 becomes 20;
            // Math.Round sends midpoints to even, so 25 also gives 20.
            return System.Math.Round((value - slider.Minimum) / tick) * tick
                   + slider.Minimum;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double newValue = e.NewValue;

            // Listeners receive the value divided by 100, so 50 arrives as 0.5.
            this.SliderValueChange?.Invoke((double)(newValue / 100));
            e.Handled = true;
        }
    }
}
