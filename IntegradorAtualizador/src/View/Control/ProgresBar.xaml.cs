/*
 * User control that draws a progress bar by setting the fill element's width to the ratio of Value
 * to Maximum times the control's current width. Value and Maximum are dependency properties that
 * share one change callback, so a change to either one redraws the fill.
 */
using System.Windows;
using System.Windows.Controls;

namespace IntegradorAtualizador.View.Control
{
    public partial class ProgresBar : UserControl
    {
        /// <summary>
        /// Defaults are 0 for Value and 100 for Maximum, so a value of 0–100 reads directly as a
        /// percentage.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ProgresBar), new PropertyMetadata(0d, OnValueChanged));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(ProgresBar), new PropertyMetadata(100d, OnValueChanged));

        public ProgresBar()
        {
            InitializeComponent();
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var progressBar = d as ProgresBar;
            if (progressBar != null)
            {
                progressBar.UpdateProgress();
            }
        }

        private void UpdateProgress()
        {
            // A Maximum of 0 or less gives an empty fill. Example: Value 30 with Maximum 100 and
            // ActualWidth 200 gives a fill 60 wide. It runs only when Value or Maximum changes, so
            // it uses the width at that moment.
            var percentual = Maximum > 0 ? Value / Maximum : 0;
            ProgressBarFill.Width = percentual * ActualWidth;
        }
    }
}
