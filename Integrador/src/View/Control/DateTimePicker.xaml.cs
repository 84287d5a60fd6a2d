/*
 * User control that combines a calendar date (CalDisplay) and a typed time (tbHora) into one
 * nullable SelectedDate, shown in DateDisplay as dd/MM/yyyy HH:mm. Calendar selection, time edits
 * and the save button all go through CalDisplay_SelectedDatesChanged, which assigns SelectedDate.
 * The property callback then raises SelectedDateChanged and writes the value back into the time
 * box, calendar and display. DisplayDateStart and DisplayDateEnd are forwarded to the calendar,
 * and ConverterBitmap turns a GDI+ bitmap into a frozen WPF image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Integrador.View.Control
{
    public partial class DateTimePicker : UserControl
    {
        private const string DateTimeFormat = "dd/MM/yyyy HH:mm";        
        public event EventHandler SelectedDateChanged;


        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register(
            nameof(SelectedDate),
            typeof(DateTime?),
            typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DateTimePicker)d).OnSelectedDateChanged()));
        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            // The text boxes and SelectedDateChanged update whenever the value changes, whether
            // through this accessor, bindings or SetValue.
            set => SetValue(SelectedDateProperty, value);
        }

        private void OnSelectedDateChanged()
        {
            // Setting null raises no event and leaves the text boxes showing the previous value.
            if (SelectedDate != null)
            {
                SelectedDateChanged?.Invoke(this, EventArgs.Empty);

                // Hours 1 to 9 get no leading zero (9:05), hour 0 is written as "00" (00:05), and
                // minutes are always padded to two digits (14:30).
                if (SelectedDate.Value.Hour != 0)
                    tbHora.Text = SelectedDate.Value.Hour.ToString() + ":" + (SelectedDate.Value.Minute < 10 ? "0" : "") + SelectedDate.Value.Minute.ToString();
                else
                    tbHora.Text = SelectedDate.Value.Hour.ToString() + "0:" + (SelectedDate.Value.Minute < 10 ? "0" : "") + SelectedDate.Value.Minute.ToString();

                // This can fire the calendar's change handler again, but it rebuilds the same
                // value, and a dependency property does not call its callback when the value is
                // unchanged, so the cycle stops.
                CalDisplay.SelectedDate = SelectedDate.Value;
                DateDisplay.Text = SelectedDate.Value.ToString(DateTimeFormat);
            }
        }

        public DateTimePicker()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty DisplayDateStartProperty = DependencyProperty.Register(
            nameof(DisplayDateStart),
            typeof(DateTime),
            typeof(DateTimePicker),
            new PropertyMetadata(DateTime.Today, OnDisplayDateStartChanged));
        public DateTime DisplayDateStart
        {
            get => (DateTime)GetValue(DisplayDateStartProperty);
            set => SetValue(DisplayDateStartProperty, value);
        }
        private static void OnDisplayDateStartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (DateTimePicker)d;
            source.CalDisplay.DisplayDateStart = (DateTime)e.NewValue;
        }

        public static readonly DependencyProperty DisplayDateEndProperty = DependencyProperty.Register(
            nameof(DisplayDateEnd),
            typeof(DateTime?),
            typeof(DateTimePicker),
            new PropertyMetadata(null, OnDisplayDateEndChanged));
        public DateTime? DisplayDateEnd
        {
            get => (DateTime?)GetValue(DisplayDateEndProperty);
            set => SetValue(DisplayDateEndProperty, value);
        }
        private static void OnDisplayDateEndChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (DateTimePicker)d;
            source.CalDisplay.DisplayDateEnd = (DateTime?)e.NewValue;
        }

        private void CalDisplay_SelectedDatesChanged(object sender, EventArgs e)
        {
            // An empty or unparsable time, such as "25:00", falls back to 23:59:59, the last
            // second of the chosen day.
            if (!TimeSpan.TryParse(tbHora.Text, out var time))
            {
                time = new TimeSpan(23, 59, 59);
            }

            // Nothing is combined until a date is selected in the calendar.
            if (CalDisplay.SelectedDate == null)
                return;
            // .Date drops any time part of the calendar value, e.g. 10/03 plus 14:30 gives 10/03
            // 14:30.
            var dateTime = CalDisplay.SelectedDate.Value.Date + time;
            DateDisplay.Text = dateTime.ToString(DateTimeFormat);
            SelectedDate = dateTime;
        }

        private void SaveTime_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the combine step so typed time is applied, then unchecks the toggle that
            // keeps the popup open.
            CalDisplay_SelectedDatesChanged(SaveTime, EventArgs.Empty);
            PopUpCalendarButton.IsChecked = false;
        }

        private void Time_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalDisplay_SelectedDatesChanged(sender, e);
        }

        private void CalDisplay_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The calendar keeps mouse capture after a click on its days; releasing it lets the
            // next click reach the time box or button at once.
            if (System.Windows.Input.Mouse.Captured is System.Windows.Controls.Primitives.CalendarItem)
            {
                System.Windows.Input.Mouse.Capture(null);
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        internal static BitmapSource ConverterBitmap(System.Drawing.Bitmap bm)
        {
            // GetHbitmap creates a GDI object that must be freed with DeleteObject; the finally
            // frees it even if conversion throws.
            var hBitmap = bm.GetHbitmap();
            try
            {
                var source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
                // Freezing makes the image read-only so other threads can use it.
                source.Freeze();
                return source;
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }
    }
}
