/*
 * Overlays an adjustable crop rectangle on a UI element: a PuncturedRect shades everything outside
 * the rectangle, and a canvas above it holds eight resize handles, a nearly invisible move thumb,
 * an optional mask image and a border line. A drag runs DragStarted (StartResize or StartMove),
 * then DragDelta (HandleThumb or HandleMove), then DragCompleted (EndResize), and these share the
 * start rectangle, the accumulated offsets, _currentResize and the drag flags. Drag handlers and
 * ApplyCrop write the result into the mask's RectInterior, move the overlays with SetThumbs and
 * call NotifyCropChangedCoalesced, which raises CropChanged once per dispatcher pass. A timer can
 * also raise CropChanged at a fixed rate. The allowed area comes from GetActiveBounds, and BpsCrop
 * renders the element and cuts that rectangle out as a bitmap.
 */
namespace Integrador.View.CustomAdorner
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    using System.Windows.Threading;


    /// <summary>
    /// Owns two visual children held in _vc, the shading mask and the thumb canvas, and exposes
    /// them to WPF through VisualChildrenCount and GetVisualChild. Crop coordinates are
    /// device-independent units in the adorned element's own space.
    /// </summary>
    public class CroppingAdorner : Adorner
    {
        #region Variables
        /// <summary>
        /// Default size of the thumb cursors.
        /// </summary>
        private const int _cpxThumbWidth = 6;

        /// <summary>
        /// Smallest allowed crop size (in WPF device-independent units).
        /// </summary>
        private const double MIN_SIZE = 80.0;



        private Point _lastMousePos;
        private bool _isResizing = false;

        /// <summary>
        /// VideoBounds as of the last ReprojectCrop call, used as the reference frame for mapping
        /// the crop into the new bounds; it stays empty until the first call with valid bounds.
        /// </summary>
        private Rect _lastVideoBounds;

        private Rectangle _rectBorder;
        private static Color corRecorte = Color.FromRgb(0x38, 0x63, 0x62);
        /// <summary>
        /// Static, so every adorner shares this one brush for the border stroke.
        /// </summary>
        private static readonly Brush BabyBlue = new SolidColorBrush(corRecorte);

        /// <summary>
        /// Its RectInterior is the authoritative crop rectangle; ClippingRectangle, the drag
        /// handlers and BpsCrop all read it from here.
        /// </summary>
        private PuncturedRect _prCropMask;

        /// <summary>
        /// ArrangeOverride arranges this canvas to the element's full render size at the origin, so
        /// Canvas.Left/Top values equal crop coordinates.
        /// </summary>
        private Canvas _cnvThumbs;
        private CropThumb _crtTopLeft;
        private CropThumb _crtTopRight;
        private CropThumb _crtBottomLeft;
        private CropThumb _crtBottomRight;
        private CropThumb _crtTop;
        private CropThumb _crtLeft;
        private CropThumb _crtBottom;
        private CropThumb _crtRight;
        private VisualCollection _vc;
        /// <summary>
        /// Read once per process in the static constructor; UnitsToPx and the RenderTargetBitmap in
        /// BpsCrop both scale by these values.
        /// </summary>
        private static double s_dpiX;
        private static double s_dpiY;


        /// <summary>
        /// Readonly thumb used to drag around the crop region.
        /// </summary>
        private Thumb _thMove;
        /// <summary>
        /// Sized and positioned over the crop rectangle by SetThumbs; it is not hit-testable, so
        /// mouse input passes through it to the move thumb.
        /// </summary>
        private Image _imgMask;


        #endregion

        #region Public Events

        /// <summary>
        /// True from a thumb's DragStarted until its DragCompleted, because StartMove and
        /// StartResize set _isDragging and EndResize clears both flags.
        /// </summary>
        public bool IsUserInteracting => _isDragging || _isResizing;

        /// <summary>
        /// When both width and height are positive, GetActiveBounds intersects it with the
        /// element's render size and limits moves and resizes to that area; otherwise the whole
        /// element is allowed.
        /// </summary>
        public Rect VideoBounds { get; set; }


        public ImageSource MaskSource
        {
            get { return (ImageSource)GetValue(MaskSourceProperty); }
            set { SetValue(MaskSourceProperty, value); }
        }
        public double MaskOpacity
        {
            get { return (double)GetValue(MaskOpacityProperty); }
            set { SetValue(MaskOpacityProperty, value); }
        }
        public Stretch MaskStretch
        {
            get { return (Stretch)GetValue(MaskStretchProperty); }
            set { SetValue(MaskStretchProperty, value); }
        }
        public bool IsMaskVisible
        {
            get { return (bool)GetValue(IsMaskVisibleProperty); }
            set { SetValue(IsMaskVisibleProperty, value); }
        }

        /// <summary>
        /// Forwards the new source to _imgMask and recomputes the aspect used by LockAspectToMask.
        /// For example, a 1920×1080 bitmap gives 1920/1080 ≈ 1.778, while null or a non-bitmap
        /// source gives 0, which turns the aspect lock off in HandleThumb and ApplyCrop.
        /// </summary>
        private static void OnMaskSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var a = (CroppingAdorner)d;
            if (a._imgMask != null)
                a._imgMask.Source = (ImageSource)e.NewValue;

            // 1) se a máscara é um BitmapSource, pega as dimensões reais
            var bmp = e.NewValue as BitmapSource;
            // The PixelHeight check keeps the division from running with a zero denominator.
            if (bmp != null && bmp.PixelHeight > 0)
            {
                a._maskAspect = (double)bmp.PixelWidth / bmp.PixelHeight;
            }
            else
            {
                // 2) caso não seja BitmapSource (ex.: DrawingImage de vetor)
                //    mantemos 0 para “permitir livre”.
                a._maskAspect = 0;
            }
        }
        private static void OnMaskOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var a = (CroppingAdorner)d;
            if (a._imgMask != null) a._imgMask.Opacity = (double)e.NewValue;
        }
        private static void OnMaskStretchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var a = (CroppingAdorner)d;
            if (a._imgMask != null) a._imgMask.Stretch = (Stretch)e.NewValue;
        }
        /// <summary>
        /// False maps to Collapsed, so a hidden mask takes no layout space; the constructor also
        /// starts the image collapsed, matching the false default.
        /// </summary>
        private static void OnMaskVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var a = (CroppingAdorner)d;
            if (a._imgMask != null) a._imgMask.Visibility = ((bool)e.NewValue) ? Visibility.Visible : Visibility.Collapsed;
        }
        private double proporcaoMinimaEmRelacaoAoPai = 2.0;


        /// <summary>
        /// When true and _maskAspect is positive, corner drags and ApplyCrop keep width/height
        /// equal to _maskAspect. Edge drags in HandleThumb do not read this flag, so an edge drag
        /// can change the ratio.
        /// </summary>
        public bool LockAspectToMask
        {
            get { return (bool)GetValue(LockAspectToMaskProperty); }
            set { SetValue(LockAspectToMaskProperty, value); }
        }

        public static readonly DependencyProperty LockAspectToMaskProperty =
          DependencyProperty.Register(nameof(LockAspectToMask), typeof(bool), typeof(CroppingAdorner),
            new PropertyMetadata(false));
        public static readonly DependencyProperty MaskSourceProperty =
 DependencyProperty.Register("MaskSource", typeof(ImageSource), typeof(CroppingAdorner),
 new PropertyMetadata(null, OnMaskSourceChanged));

        public static readonly DependencyProperty MaskOpacityProperty =
           DependencyProperty.Register("MaskOpacity", typeof(double), typeof(CroppingAdorner),
               new PropertyMetadata(1.0, OnMaskOpacityChanged));

        public static readonly DependencyProperty MaskStretchProperty =
            DependencyProperty.Register("MaskStretch", typeof(Stretch), typeof(CroppingAdorner),
                new PropertyMetadata(Stretch.Fill, OnMaskStretchChanged));

        /// <summary>
        /// Defaults: opacity 1.0, Stretch.Fill, mask hidden. The callbacks run only on changes, so
        /// the constructor gives _imgMask matching initial values itself.
        /// </summary>
        public static readonly DependencyProperty IsMaskVisibleProperty =
            DependencyProperty.Register("IsMaskVisible", typeof(bool), typeof(CroppingAdorner),
                new PropertyMetadata(false, OnMaskVisibleChanged));
        /// <summary>
        /// Gets the cropping rectangle of the adorned element.
        /// </summary>
        public Rect ClippingRectangle => this._prCropMask.RectInterior;



        // estado do arrasto do crop
        private Point _dragStartMouse;
        private Rect _dragStartRect;     // retângulo do crop no início do arrasto
        private bool _isDragging;


        // resize por borda
        private enum ResizeKind { None, Top, Bottom, Left, Right, TopLeft, TopRight, BottomLeft, BottomRight, Move }


        /// <summary>
        /// Event raised when the adorner is updated.
        /// </summary>
        public event RoutedEventHandler CropChanged
        {
            // Stored through the routed-event system, so handlers can also be attached higher up
            // the tree where the bubbling event arrives.
            add { this.AddHandler(CroppingAdorner.CropChangedEvent, value); }
            remove { this.RemoveHandler(CroppingAdorner.CropChangedEvent, value); }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Dependency property to set the color of the fill.
        /// </summary>
        public static DependencyProperty FillProperty;
        /// <summary>
        /// Runs once before the first instance. It reads the screen DPI through GDI+ for the
        /// desktop window handle (IntPtr.Zero) and registers Fill as a second owner of
        /// Shape.FillProperty. The default brush is red with alpha 80 of 255, which makes the area
        /// outside the crop translucent. baseCor is a copy of the Color struct, so setting A does
        /// not change Colors.Red.
        /// </summary>
        static CroppingAdorner()
        {
            // cor base
            var baseCor = Colors.Red;

            // DPI
            var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            s_dpiX = g.DpiX;   // ex.: 96 ou 120/144 (normalmente igual em X e Y no Windows)
            s_dpiY = g.DpiY;

            baseCor.A = 80;
            // AddOwner reuses Shape's Fill property; OverrideMetadata then gives this type its own
            // default brush and a change callback.
            CroppingAdorner.FillProperty = Shape.FillProperty.AddOwner(typeof(CroppingAdorner));

            CroppingAdorner.FillProperty.OverrideMetadata(typeof(CroppingAdorner),
              new PropertyMetadata(new SolidColorBrush(baseCor),
                new PropertyChangedCallback(CroppingAdorner.FillPropChanged)));
        }


        /// <summary>
        /// Gets or sets a Brush with which to fill the area excluded by the cropping
        /// rectangle. This is implemented as a DependencyProperty.
        /// </summary>
        public Brush Fill
        {
            get => (Brush)this.GetValue(CroppingAdorner.FillProperty);
            set => this.SetValue(CroppingAdorner.FillProperty, value);
        }
        /// <summary>
        /// Pushes a new brush to the shading mask. The default value never triggers this callback,
        /// so the constructor copies Fill to the mask once.
        /// </summary>
        private static void FillPropChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (d is not CroppingAdorner croppingAdorner)
                return;
            croppingAdorner._prCropMask.Fill = (Brush)args.NewValue;
        }






        /// <summary>
        /// When true, the timer runs from Loaded until Unloaded and raises CropChanged on every
        /// tick, even with no drag. When false, it runs only between StartResize/StartMove and
        /// EndResize.
        /// </summary>
        public bool LivePreviewAlways { get; set; } = true;

        #endregion


        /// <summary>
        /// Starts at 1.0 until MaskSource is set, so LockAspectToMask without a mask locks corner
        /// drags to a square. A value of 0 means no lock.
        /// </summary>
        double _maskAspect = 1.0; // W/H da máscara (px) – exposto via MaskSource


        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so the handler can raise routed events
        /// and touch WPF objects directly.
        /// </summary>
        readonly DispatcherTimer _liveTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(33) // ~30 fps de update do preview
        };

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="adornedElement">The element to be adorned.</param>
        /// <param name="rcInit">The initial cropping rectangle in units.</param>
        public CroppingAdorner(UIElement adornedElement, Rect rcInit) : base(adornedElement)
        {

            // Order in _vc is drawing order: the shading mask is added first, so the canvas with
            // the handles draws on top of it.
            this._vc = new VisualCollection(this);
            this._prCropMask = new PuncturedRect();
            // The mask is excluded from hit testing so mouse input reaches the thumbs on the
            // canvas.
            this._prCropMask.IsHitTestVisible = false;
            this._prCropMask.RectInterior = rcInit;
            // The default Fill never goes through FillPropChanged, so it is copied to the mask
            // here.
            this._prCropMask.Fill = this.Fill;
            this._vc.Add(this._prCropMask);

            this._cnvThumbs = new Canvas();
            this._cnvThumbs.HorizontalAlignment = HorizontalAlignment.Stretch;
            this._cnvThumbs.VerticalAlignment = VerticalAlignment.Stretch;
            this._vc.Add(this._cnvThumbs);




            // Edge thumbs are built the same way as corner thumbs; BuildCorner gives each z-index
            // 3, above the move thumb, mask image and border.
            this.BuildCorner(ref this._crtTop, Cursors.SizeNS);
            this.BuildCorner(ref this._crtBottom, Cursors.SizeNS);
            this.BuildCorner(ref this._crtLeft, Cursors.SizeWE);
            this.BuildCorner(ref this._crtRight, Cursors.SizeWE);
            this.BuildCorner(ref this._crtTopLeft, Cursors.SizeNWSE);
            this.BuildCorner(ref this._crtTopRight, Cursors.SizeNESW);
            this.BuildCorner(ref this._crtBottomLeft, Cursors.SizeNESW);
            this.BuildCorner(ref this._crtBottomRight, Cursors.SizeNWSE);
            // SetThumbs sizes this thumb to cover the whole crop rectangle, so pressing anywhere
            // inside the crop starts a move. Opacity 0.01 renders it almost invisibly, and opacity
            // does not affect hit testing.
            this._thMove = new Thumb()
            {
                Cursor = Cursors.SizeAll,
                Background = Brushes.Transparent
               ,
                Opacity = 0.01
            };
            this._cnvThumbs.Children.Add(this._thMove);
            Canvas.SetZIndex(this._thMove, 1);


            // Each DragDelta reaches HandleThumb or HandleMove, which act according to
            // _currentResize as set by the same thumb's DragStarted.
            this._crtBottomLeft.DragDelta += new DragDeltaEventHandler(this.HandleBottomLeft);
            this._crtBottomRight.DragDelta += new DragDeltaEventHandler(this.HandleBottomRight);
            this._crtTopLeft.DragDelta += new DragDeltaEventHandler(this.HandleTopLeft);
            this._crtTopRight.DragDelta += new DragDeltaEventHandler(this.HandleTopRight);
            this._crtTop.DragDelta += new DragDeltaEventHandler(this.HandleTop);
            this._crtBottom.DragDelta += new DragDeltaEventHandler(this.HandleBottom);
            this._crtRight.DragDelta += new DragDeltaEventHandler(this.HandleRight);
            this._crtLeft.DragDelta += new DragDeltaEventHandler(this.HandleLeft);
            this._thMove.DragDelta += new DragDeltaEventHandler(this.HandleMove);



            // Created after the DragDelta wiring but before any mask property can change, so
            // OnMask*Changed always finds it non-null once construction ends.
            this._imgMask = new Image()
            {
                IsHitTestVisible = false,
                // começa invisível; só mostra quando MaskSource setar
                Visibility = Visibility.Collapsed,
                Stretch = System.Windows.Media.Stretch.Fill, // ← preenche 100% do crop
                Opacity = 1.0
            };
            this._cnvThumbs.Children.Add(this._imgMask);
            Canvas.SetZIndex(this._imgMask, 1);



            // --- retângulo permanente de seleção do recorte ---
            _rectBorder = new Rectangle
            {
                Stroke = BabyBlue,
                StrokeThickness = 1.0,
                Fill = Brushes.Transparent,
                IsHitTestVisible = false
            };
            // The border outlines the crop at all times. It is not hit-testable, so the move thumb
            // underneath still receives drags.
            this._cnvThumbs.Children.Add(_rectBorder);
            Canvas.SetZIndex(_rectBorder, 2); // por cima da máscara




            // StartResize must run before the first delta: HandleThumb computes every frame from
            // _dragStartRect plus the accumulated offsets that StartResize resets to zero.
            _crtBottomLeft.DragStarted += (_, e) => StartResize(ResizeKind.BottomLeft);
            _crtBottomRight.DragStarted += (_, e) => StartResize(ResizeKind.BottomRight);
            _crtTopLeft.DragStarted += (_, e) => StartResize(ResizeKind.TopLeft);
            _crtTopRight.DragStarted += (_, e) => StartResize(ResizeKind.TopRight);
            _crtTop.DragStarted += (_, e) => StartResize(ResizeKind.Top);
            _crtBottom.DragStarted += (_, e) => StartResize(ResizeKind.Bottom);
            _crtRight.DragStarted += (_, e) => StartResize(ResizeKind.Right);
            _crtLeft.DragStarted += (_, e) => StartResize(ResizeKind.Left);
            // StartMove switches _currentResize to Move, which HandleMove requires before it acts
            // on any delta.
            _thMove.DragStarted += (_, e) =>
            {
                _lastMousePos = Mouse.GetPosition(_cnvThumbs);
                StartMove();
            };// início

            // Every thumb, including the move thumb, ends through EndResize, which clears the
            // flags and sets _currentResize to None so stray deltas after release are ignored.
            _crtBottomLeft.DragCompleted += (_, __) => EndResize();
            _crtBottomRight.DragCompleted += (_, __) => EndResize();
            _crtTopLeft.DragCompleted += (_, __) => EndResize();
            _crtTopRight.DragCompleted += (_, __) => EndResize();
            _crtTop.DragCompleted += (_, __) => EndResize();
            _crtBottom.DragCompleted += (_, __) => EndResize();
            _crtRight.DragCompleted += (_, __) => EndResize();
            _crtLeft.DragCompleted += (_, __) => EndResize();
            _thMove.DragCompleted += (_, __) => EndResize();


            // Timer to coalesce frequent live updates
            _liveTimer.Tick += (_, __) =>
            {
                if (_isDragging || LivePreviewAlways)
                {
                    RaiseEvent(new RoutedEventArgs(CroppingAdorner.CropChangedEvent, this));
                }
            };

            // depois de criar os thumbs e antes de SetThumbs(...)
            Canvas.SetZIndex(_imgMask, 1);   // embaixo
            // SetThumbs sets the move thumb back to 1 on every call, so this value lasts only
            // until the first layout pass.
            Canvas.SetZIndex(_thMove, 2);   // por cima dela





            // react when adorned element is re-laid out (e.g., Viewbox SizeToContent)
            if (adornedElement is FrameworkElement fe)
            {
                // Subscribed here and again in Loaded; Unloaded removes it.
                fe.SizeChanged += AdornedElement_SizeChanged;
            }



            // primeira notificação no Layout final → BeginInvoke em Loaded
            this.Loaded += (_, __) =>
            {
                // Queued at Loaded priority so the first notification comes after the layout pass.
                // ArrangeOverride also notifies once, and if both happen before the queued raise
                // runs, the coalescer merges them into one event.
                this.Dispatcher.BeginInvoke(
                    new Action(NotifyCropChangedCoalesced),
                    DispatcherPriority.Loaded);

                if (LivePreviewAlways && !_liveTimer.IsEnabled)
                    _liveTimer.Start();

                if (this.AdornedElement is FrameworkElement afe)
                {
                    // Removing before adding keeps exactly one subscription when Loaded fires
                    // again after an Unloaded, and also covers the subscription made in the
                    // constructor.
                    afe.SizeChanged -= AdornedElement_SizeChanged;
                    afe.SizeChanged += AdornedElement_SizeChanged;
                }
            };

            this.Unloaded += (_, __) =>
            {
                // Stops the timer even when LivePreviewAlways is true; Loaded starts it again.
                _isDragging = false;
                _liveTimer.Stop();

                if (this.AdornedElement is FrameworkElement afe)
                    afe.SizeChanged -= AdornedElement_SizeChanged;
            };
        }
        #endregion

        void ResizeStarted(ResizeKind kind)
        {
            _isResizing = true;
            _currentResize = kind;
        }

        void ResizeCompleted()
        {
            _isResizing = false;
            _currentResize = ResizeKind.None;
        }
        #region Event Handlers


        /// Common handler for resizing thumbs.
        void HandleThumb(double drcL, double drcT, double drcW, double drcH,
                         double hDelta, double vDelta)
        {
            // Move drags go to HandleMove. Deltas after EndResize are dropped because _isResizing
            // is false.
            if (_currentResize == ResizeKind.Move || !_isResizing)
                return;

            // 0) guardas de sanidade
            var active = GetActiveBounds();
            // Rect.Empty from a non-overlapping VideoBounds has a negative-infinity width, so this
            // guard also stops resizing in that case.
            if (active.Width <= 0 || active.Height <= 0) return;

            var cur = _prCropMask.RectInterior;
            if (cur.Width <= 0 || cur.Height <= 0) return;

            // Every calculation below starts from this fixed snapshot, so rounding does not drift
            // over many small deltas.
            var start = _dragStartRect;

            // ===== Caso bordas (esquerda/direita/topo/base) =====
            if (_currentResize == ResizeKind.Left ||
                _currentResize == ResizeKind.Right ||
                _currentResize == ResizeKind.Top ||
                _currentResize == ResizeKind.Bottom)
            {
                double minW = Math.Max(MIN_SIZE, 120.0);
                double minH = Math.Max(MIN_SIZE, 120.0);

                // Running totals: the offset already applied plus this event's delta.
                double accDx = _accDx + hDelta;
                double accDy = _accDy + vDelta;

                Rect target = start;

                if (_currentResize == ResizeKind.Left)
                {
                    double left = start.Left + accDx;
                    // Clamped between the active left edge and 120 units short of the fixed right
                    // edge. For example, with start 100..400, a total of -150 gives -50 → 0
                    // (active.Left 0), and +250 gives 350 → 280, for a width of 120.
                    left = Math.Max(active.Left, Math.Min(left, start.Right - minW));
                    target = new Rect(left, start.Top, start.Right - left, start.Height);

                    // At the limit and still pushing inward, nothing changes. The accumulator is
                    // reset to the applied offset so the overshoot is not banked, and the method
                    // returns without redrawing or notifying.
                    if (Math.Abs(target.Left - cur.Left) < 0.0001 &&
                        Math.Abs(target.Width - cur.Width) < 0.0001 &&
                        hDelta > 0)
                    {
                        _accDx = cur.Left - start.Left;
                        _accDy = 0;
                        return;
                    }
                    // No overshoot is kept: the accumulator now equals the offset that was
                    // actually applied.
                    _accDx = target.Left - start.Left;
                    _accDy = 0;
                }
                else if (_currentResize == ResizeKind.Right)
                {
                    double right = start.Right + accDx;
                    // Mirror of the Left case: the right edge stays within active.Right and at
                    // least 120 units past start.Left.
                    right = Math.Min(active.Right, Math.Max(right, start.Left + minW));
                    target = new Rect(start.Left, start.Top, right - start.Left, start.Height);

                    if (Math.Abs(target.Right - cur.Right) < 0.0001 &&
                        Math.Abs(target.Width - cur.Width) < 0.0001 &&
                        hDelta < 0)
                    {
                        _accDx = cur.Right - start.Right;
                        _accDy = 0;
                        return;
                    }
                    _accDx = target.Right - start.Right;
                    _accDy = 0;
                }
                else if (_currentResize == ResizeKind.Top)
                {
                    double top = start.Top + accDy;
                    top = Math.Max(active.Top, Math.Min(top, start.Bottom - minH));
                    target = new Rect(start.Left, top, start.Width, start.Bottom - top);

                    if (Math.Abs(target.Top - cur.Top) < 0.0001 &&
                        Math.Abs(target.Height - cur.Height) < 0.0001 &&
                        vDelta > 0)
                    {
                        _accDx = 0;
                        _accDy = cur.Top - start.Top;
                        return;
                    }
                    _accDx = 0;
                    _accDy = target.Top - start.Top;
                }
                else // Bottom
                {
                    double bottom = start.Bottom + accDy;
                    bottom = Math.Min(active.Bottom, Math.Max(bottom, start.Top + minH));
                    target = new Rect(start.Left, start.Top, start.Width, bottom - start.Top);

                    if (Math.Abs(target.Bottom - cur.Bottom) < 0.0001 &&
                        Math.Abs(target.Height - cur.Height) < 0.0001 &&
                        vDelta < 0)
                    {
                        _accDx = 0;
                        _accDy = cur.Bottom - start.Bottom;
                        return;
                    }
                    _accDx = 0;
                    _accDy = target.Bottom - start.Bottom;
                }

                // Same commit sequence as the other paths: store the rectangle, move the overlays,
                // request one coalesced CropChanged.
                _prCropMask.RectInterior = target;
                SetThumbs(target);
                NotifyCropChangedCoalesced();
                return;
            }

            // ===== Caso cantos (âncora é sempre um canto) =====
            var (anchor, startTarget) = GetAnchorAndTarget(start);

            bool resizeToRight = _resizeToRight;
            bool resizeToDown = _resizeToDown;

            bool isCornerDrag =
                _currentResize == ResizeKind.TopLeft ||
                _currentResize == ResizeKind.TopRight ||
                _currentResize == ResizeKind.BottomLeft ||
                _currentResize == ResizeKind.BottomRight;

            // Aspect is only enforced for corner drags with a usable mask ratio; an aspect of 0
            // makes BuildRectKeepingAspect use the raw box.
            bool keepAspect = (LockAspectToMask && _maskAspect > 0) && isCornerDrag;
            double aspect = keepAspect ? _maskAspect : 0.0;
            double minWcorner = Math.Max(MIN_SIZE, 120.0);
            double minHcorner = Math.Max(MIN_SIZE, 120.0);

            if (keepAspect)
            {
                // Raises one minimum so the pair matches the aspect. For 16:9 (≈1.778), 120/120 =
                // 1 < 1.778, so minW becomes 213.3 and minH stays 120.
                if (minWcorner / minHcorner > aspect) minHcorner = minWcorner / aspect;
                else minWcorner = minHcorner * aspect;

                // Scales the minimums down if they cannot fit the active area. For an active area
                // 200 wide and 300 high, shrink = min(1, 200/213.3, 300/120) = 0.9375, giving minW
                // 200 and minH 112.5.
                double shrink = Math.Min(1.0, Math.Min(active.Width / minWcorner, active.Height / minHcorner));
                minWcorner *= shrink; minHcorner *= shrink;
            }

            double accDxC = _accDx + hDelta;
            double accDyC = _accDy + vDelta;

            var rawTarget = new Point(startTarget.X + accDxC, startTarget.Y + accDyC);

            // Fits the largest aspect-correct rectangle from the anchor toward the pointer target.
            Rect candidate = BuildRectKeepingAspect(anchor, rawTarget, aspect);

            // Too small: grows it to the minimum, keeping the aspect when locked, and rebuilds it
            // from the anchor on the side the drag direction flags point to.
            if (candidate.Width < minWcorner || candidate.Height < minHcorner)
            {
                double w = candidate.Width, h = candidate.Height;
                if (aspect > 0)
                {
                    if (w < minWcorner) { w = minWcorner; h = w / aspect; }
                    if (h < minHcorner) { h = minHcorner; w = h * aspect; }
                }
                else { w = Math.Max(minWcorner, w); h = Math.Max(minHcorner, h); }

                double left = resizeToRight ? anchor.X : anchor.X - w;
                double top = resizeToDown ? anchor.Y : anchor.Y - h;
                double right = resizeToRight ? anchor.X + w : anchor.X;
                double bottom = resizeToDown ? anchor.Y + h : anchor.Y;
                candidate = new Rect(new Point(left, top), new Point(right, bottom));
            }

            // Does not fit the active area: both sides are scaled by one factor toward the room
            // available from the anchor in the drag direction, then held between the minimum and
            // that room.
            if (!active.Contains(candidate))
            {
                double fitW = candidate.Width, fitH = candidate.Height;
                double availX = resizeToRight ? active.Right - anchor.X : anchor.X - active.Left;
                double availY = resizeToDown ? active.Bottom - anchor.Y : anchor.Y - active.Top;

                // No room at all on the drag side of the anchor, so the rectangle is left
                // unchanged.
                if (availX <= 0 || availY <= 0) return;

                double shrink = Math.Min(1.0, Math.Min(
                    fitW > 0 ? availX / fitW : 1.0,
                    fitH > 0 ? availY / fitH : 1.0));
                fitW *= shrink; fitH *= shrink;

                // The minimum is applied before the room limit, so when the room is smaller than
                // the minimum the room wins, and the aspect may not hold exactly.
                if (fitW < minWcorner) fitW = minWcorner;
                if (fitH < minHcorner) fitH = minHcorner;
                if (fitW > availX) fitW = availX;
                if (fitH > availY) fitH = availY;

                double left = resizeToRight ? anchor.X : anchor.X - fitW;
                double top = resizeToDown ? anchor.Y : anchor.Y - fitH;
                double right = resizeToRight ? anchor.X + fitW : anchor.X;
                double bottom = resizeToDown ? anchor.Y + fitH : anchor.Y;
                candidate = new Rect(new Point(left, top), new Point(right, bottom));
            }

            // A delta counts as shrinking when it moves the dragged corner back toward the anchor,
            // for example a negative hDelta when the corner is on the right.
            bool shrinkingX = resizeToRight ? (hDelta < 0) : (hDelta > 0);
            bool shrinkingY = resizeToDown ? (vDelta < 0) : (vDelta > 0);

            // The result equals the current rectangle and the pointer is pushing inward, so the
            // accumulators are re-synced to the current corner and nothing is redrawn.
            if (Math.Abs(candidate.Left - cur.Left) < 0.0001 &&
                Math.Abs(candidate.Top - cur.Top) < 0.0001 &&
                Math.Abs(candidate.Width - cur.Width) < 0.0001 &&
                Math.Abs(candidate.Height - cur.Height) < 0.0001 &&
                (shrinkingX || shrinkingY))
            {
                var edgePt = new Point(
                    resizeToRight ? cur.Right : cur.Left,
                    resizeToDown ? cur.Bottom : cur.Top);

                _accDx = edgePt.X - startTarget.X;
                _accDy = edgePt.Y - startTarget.Y;
                return;
            }

            _prCropMask.RectInterior = candidate;
            SetThumbs(candidate);
            NotifyCropChangedCoalesced();

            // recomputa anchor/target exatos a partir do rect aplicado
            var appliedTarget = new Point(
                resizeToRight ? candidate.Right : candidate.Left,
                resizeToDown ? candidate.Bottom : candidate.Top);

            _accDx = appliedTarget.X - startTarget.X;
            _accDy = appliedTarget.Y - startTarget.Y;
        }

        /// <summary>
        /// Which side of the anchor the dragged corner or edge lies on, set in StartResize; for
        /// example TopLeft gives false/false, so new rectangles extend left and up from the anchor.
        /// </summary>
        bool _resizeToRight;
        bool _resizeToDown;
        /// <summary>
        /// Offset of the dragged edge or corner from its position in _dragStartRect, kept equal to
        /// the offset actually applied.
        /// </summary>
        double _accDx, _accDy;
        const double _minWidth = 120, _minHeight = 120;

        /// <summary>
        /// Handle for the bottom left thumb.
        /// </summary>
        private void HandleBottomLeft(object sender,
          DragDeltaEventArgs args)
        {
            // Ignores deltas not raised by a CropThumb. HandleThumb picks its behaviour from
            // _currentResize, which this same thumb's DragStarted set.
            if (!(sender is CroppingAdorner.CropThumb))
                return;
            this.HandleThumb(1.0, 0.0, -1.0, 1.0, args.HorizontalChange,
              args.VerticalChange);
        }



        /// <summary>
        /// Handle for the bottom right thumb.
        /// </summary>
        private void HandleBottomRight(object sender,
          DragDeltaEventArgs args)
        {
            if (!(sender is CroppingAdorner.CropThumb))
                return;
            this.HandleThumb(0.0, 0.0, 1.0, 1.0, args.HorizontalChange,
              args.VerticalChange);
        }

        /// <summary>
        /// Handle for the top right thumb.
        /// </summary>
        private void HandleTopRight(object sender,
          DragDeltaEventArgs args)
        {
            if (!(sender is CroppingAdorner.CropThumb))
                return;
            this.HandleThumb(0.0, 1.0, 1.0, -1.0, args.HorizontalChange,
              args.VerticalChange);
        }

        /// <summary>
        /// Handle for the top left thumb.
        /// </summary>
        private void HandleTopLeft(object sender,
          DragDeltaEventArgs args)
        {
            if (!(sender is CroppingAdorner.CropThumb))
                return;
            this.HandleThumb(1.0, 1.0, -1.0, -1.0, args.HorizontalChange,
              args.VerticalChange);
        }

        /// <summary>
        /// Handle for the top.
        /// </summary>
        private void HandleTop(object sender,
          DragDeltaEventArgs args)
        {
            if (!(sender is CroppingAdorner.CropThumb))
                return;
            this.HandleThumb(0.0, 1.0, 0.0, -1.0, args.HorizontalChange,
              args.VerticalChange);
        }

        /// <summary>
        /// Handle for the left.
        /// </summary>
        private void HandleLeft(object sender,
          DragDeltaEventArgs args)
        {
            if (!(sender is CroppingAdorner.CropThumb))
                return;
            this.HandleThumb(1.0, 0.0, -1.0, 0.0, args.HorizontalChange,
              args.VerticalChange);
        }

        /// <summary>
        /// Handle for the right.
        /// </summary>
        private void HandleRight(object sender,
          DragDeltaEventArgs args)
        {
            if (!(sender is CroppingAdorner.CropThumb))
                return;
            this.HandleThumb(0.0, 0.0, 1.0, 0.0, args.HorizontalChange,
              args.VerticalChange);
        }

        /// <summary>
        /// Handle for the bottom.
        /// </summary>
        private void HandleBottom(object sender,
          DragDeltaEventArgs args)
        {
            if (!(sender is CroppingAdorner.CropThumb))
                return;
            this.HandleThumb(0.0, 0.0, 0.0, 1.0, args.HorizontalChange,
              args.VerticalChange);
        }


        /// <summary>
        /// Keeps the crop size and slides it so it still fits the element's new render size,
        /// without letting the origin go negative. For example, after the width shrinks to 500, a
        /// rectangle at Left 450 with width 200 moves to Left 300. The rectangle is left alone
        /// during a drag.
        /// </summary>
        void AdornedElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_isDragging) return;

            var fe = sender as FrameworkElement;
            if (fe == null) return;

            var rc = _prCropMask.RectInterior;
            if (rc.Width <= 0 || rc.Height <= 0) return;

            // tenta manter o corte em coordenadas do MediaContainer
            double left = Math.Min(rc.Left, fe.RenderSize.Width - rc.Width);
            // A rectangle taller than the element gives a negative value here, which the next step
            // raises to 0.
            double top = Math.Min(rc.Top, fe.RenderSize.Height - rc.Height);

            // evita negativos
            left = Math.Max(0, left);
            top = Math.Max(0, top);

            var newR = new Rect(left, top, rc.Width, rc.Height);
            if (newR != rc)
                _prCropMask.RectInterior = newR;
        }

        #endregion
        /// <summary>
        /// Sets the positions of the cropping thumbs.
        /// </summary>
        /// <param name="rc">The total cropping rectangle, in unit
        /// coordinates.</param>
        private void SetThumbs(Rect rc)
        {
            // Handles are centred on the four corners and four edge midpoints by CropThumb.SetPos.
            // The move thumb, mask image and border are placed to cover rc exactly. Math.Max(0,
            // ...) keeps the sizes non-negative, because FrameworkElement rejects a negative Width
            // or Height.
            this._crtBottomRight.SetPos(rc.Right, rc.Bottom);
            this._crtTopLeft.SetPos(rc.Left, rc.Top);
            this._crtTopRight.SetPos(rc.Right, rc.Top);
            this._crtBottomLeft.SetPos(rc.Left, rc.Bottom);
            this._crtTop.SetPos(rc.Left + rc.Width / 2.0, rc.Top);
            this._crtBottom.SetPos(rc.Left + rc.Width / 2.0, rc.Bottom);
            this._crtLeft.SetPos(rc.Left, rc.Top + rc.Height / 2.0);
            this._crtRight.SetPos(rc.Right, rc.Top + rc.Height / 2.0);

            if (_thMove != null)
            {
                Canvas.SetLeft(_thMove, rc.Left);
                Canvas.SetTop(_thMove, rc.Top);
                _thMove.Width = Math.Max(0, rc.Width);
                _thMove.Height = Math.Max(0, rc.Height);

                // garante que o arrasto fique acima da máscara
                Canvas.SetZIndex(_thMove, 1);
            }
            if (_imgMask != null)
            {
                Canvas.SetLeft(_imgMask, rc.Left);
                Canvas.SetTop(_imgMask, rc.Top);
                _imgMask.Width = Math.Max(0, rc.Width);
                _imgMask.Height = Math.Max(0, rc.Height);
            }
            if (_rectBorder != null)
            {
                Canvas.SetLeft(_rectBorder, rc.Left);
                Canvas.SetTop(_rectBorder, rc.Top);
                _rectBorder.Width = Math.Max(0, rc.Width);
                _rectBorder.Height = Math.Max(0, rc.Height);
            }
        }



        #region Protected Methods
        /// <summary>
        /// On each layout pass, the exterior of the shading mask is set to the element's full
        /// render size, the mask and thumb canvas are arranged to that rectangle, and the overlays
        /// are re-placed on the current crop. The first pass also sends the initial CropChanged.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            //Windows: PuncturedRect configurations

            var rc = new Rect(0, 0, this.AdornedElement.RenderSize.Width,
              this.AdornedElement.RenderSize.Height);
            this._prCropMask.RectExterior = rc;
            var rectInterior = this._prCropMask.RectInterior;
            this._prCropMask.Arrange(rc);

            this._cnvThumbs.Arrange(rc);
            this.SetThumbs(rectInterior);

            if (!_firedInitial)
            {
                _firedInitial = true;
                NotifyCropChangedCoalesced();
            }

            return finalSize;
        }
        #endregion  Protected Methods

        // flag para saber se já notificamos no Layout final
        bool _firedInitial = false;

        /// <summary>
        /// Handle for the move thumb.
        /// </summary>
        private void HandleMove(object sender, DragDeltaEventArgs args)
        {
            // Works on each event's delta directly rather than on accumulated offsets, clamping it
            // so the rectangle stays inside the active bounds. For example, with bounds.Left 0,
            // cur.Left 10 and dx -25, dx becomes -10 and the crop lands at Left 0.
            if (_currentResize != ResizeKind.Move)
                return;

            var cur = _prCropMask.RectInterior;
            if (cur.Width <= 0 || cur.Height <= 0) return;

            var bounds = GetActiveBounds();

            double dx = args.HorizontalChange;
            double dy = args.VerticalChange;

            // clamp em X e Y
            if (cur.Left + dx < bounds.Left) dx = bounds.Left - cur.Left;
            if (cur.Top + dy < bounds.Top) dy = bounds.Top - cur.Top;
            if (cur.Right + dx > bounds.Right) dx = bounds.Right - cur.Right;
            if (cur.Bottom + dy > bounds.Bottom) dy = bounds.Bottom - cur.Bottom;

            var target = new Rect(cur.Left + dx, cur.Top + dy, cur.Width, cur.Height);

            _prCropMask.RectInterior = target;
            SetThumbs(target);
            NotifyCropChangedCoalesced();
        }


        #region Public Methods

        /// <summary>
        /// ClampToVideo is applied only when VideoBounds is valid; ApplyCrop then enforces the
        /// minimums, the aspect lock and the active bounds in both cases.
        /// </summary>
        public void SetInitialCrop(Rect rc)
        {
            ApplyCrop(VideoBounds.Width > 0 && VideoBounds.Height > 0 ? ClampToVideo(rc) : rc);
        }

        /// <summary>
        /// Keeps the given size and slides the position into the active bounds, then commits like
        /// the drag handlers.
        /// </summary>
        void ApplyMove(Rect rc)
        {
            var bounds = GetActiveBounds();

            double x = Math.Max(bounds.Left, Math.Min(rc.Left, bounds.Right - rc.Width));
            double y = Math.Max(bounds.Top, Math.Min(rc.Top, bounds.Bottom - rc.Height));

            var target = new Rect(x, y, rc.Width, rc.Height);
            _prCropMask.RectInterior = target;
            SetThumbs(target);
            NotifyCropChangedCoalesced();
        }


        /// <summary>
        /// Maps the crop proportionally from the previous VideoBounds to the current ones. For
        /// example, (200,100,400,225) in (0,0,800,450) normalises to (0.25,0.222,0.5,0.5) and
        /// becomes (400,200,800,450) in (0,0,1600,900). The first call with valid bounds only
        /// records them, so it must be called once before bounds change and again after.
        /// </summary>
        public void ReprojectCrop()
        {
            if (VideoBounds.Width <= 0 || VideoBounds.Height <= 0) return;
            if (_lastVideoBounds.Width <= 0 || _lastVideoBounds.Height <= 0)
            {
                _lastVideoBounds = VideoBounds;
                return;
            }

            var r = _prCropMask.RectInterior;

            double nx = (r.Left - _lastVideoBounds.Left) / _lastVideoBounds.Width;
            double ny = (r.Top - _lastVideoBounds.Top) / _lastVideoBounds.Height;
            double nw = r.Width / _lastVideoBounds.Width;
            double nh = r.Height / _lastVideoBounds.Height;

            var mapped = new Rect(
                VideoBounds.Left + nx * VideoBounds.Width,
                VideoBounds.Top + ny * VideoBounds.Height,
                nw * VideoBounds.Width,
                nh * VideoBounds.Height);

            _lastVideoBounds = VideoBounds;   // atualiza referência
            ApplyCrop(ClampToVideo(mapped));  // passa pelo seu clamp/aspect
        }


        /// <summary>
        /// Intersects rc with VideoBounds and forces each side to at least 80. For example, rc
        /// (600,300,200,200) in (0,0,640,360) gives x 600, y 300 and sizes 40 and 60, both raised
        /// to 80, so the result still runs past the video until ApplyCrop slides it back.
        /// </summary>
        Rect ClampToVideo(Rect rc)
        {
            double x = Math.Max(VideoBounds.Left, rc.Left);
            double y = Math.Max(VideoBounds.Top, rc.Top);
            double r = Math.Min(VideoBounds.Right, rc.Right);
            double b = Math.Min(VideoBounds.Bottom, rc.Bottom);

            double w = Math.Max(MIN_SIZE, r - x);
            double h = Math.Max(MIN_SIZE, b - y);

            return new Rect(x, y, w, h);
        }

        /// <summary>
        /// Returns the element's full render area, or its overlap with VideoBounds when those are
        /// set. With no overlap, Rect.Intersect returns Rect.Empty.
        /// </summary>
        Rect GetActiveBounds()
        {
            var full = new Rect(0, 0, AdornedElement.RenderSize.Width, AdornedElement.RenderSize.Height);
            if (VideoBounds.Width <= 0 || VideoBounds.Height <= 0)
                return full;
            return Rect.Intersect(VideoBounds, full);
        }

        /// <summary>
        /// Renders the adorned element and returns the cropped region as a frozen bitmap.
        /// </summary>
        public BitmapSource BpsCrop()
        {
            var margin = AdornerMargin();
            var rcInterior = _prCropMask.RectInterior;

            var pxSize = UnitsToPx(rcInterior.Width, rcInterior.Height);
            var pxOrigin = UnitsToPx(rcInterior.Left + margin.Left, rcInterior.Top + margin.Top);
            var pxTotal = UnitsToPx(AdornedElement.RenderSize.Width + margin.Left,
              AdornedElement.RenderSize.Height + margin.Top);

            // Limits the size so origin plus size stays within the rendered bitmap, and never
            // below zero.
            pxSize.X = Math.Max(Math.Min(pxTotal.X - pxOrigin.X, pxSize.X), 0);
            pxSize.Y = Math.Max(Math.Min(pxTotal.Y - pxOrigin.Y, pxSize.Y), 0);
            if (pxSize.X <= 0 || pxSize.Y <= 0)
                return null;

            var rcCrop = new Int32Rect(pxOrigin.X, pxOrigin.Y, pxSize.X, pxSize.Y);
            // Rendered at the same DPI UnitsToPx used, so the pixel rectangle lines up with the
            // rendered content.
            var rtb = new RenderTargetBitmap(pxTotal.X, pxTotal.Y, s_dpiX, s_dpiY, PixelFormats.Pbgra32);
            rtb.Render(AdornedElement);

            var wb = new WriteableBitmap(new CroppedBitmap(rtb, rcCrop));
            // A frozen bitmap is read-only and can be used from threads other than the one that
            // created it.
            if (wb.CanFreeze)
                wb.Freeze();
            return wb;
        }

        /// <summary>
        /// Raises the size to the minimums (aspect-adjusted when locked), slides the position
        /// inside the active bounds, caps the size at the bounds, and clamps the position again.
        /// For example, in (0,0,640,360) with no lock, (600,300,50,50) becomes 120×120 and then
        /// moves to (520,240).
        /// </summary>
        void ApplyCrop(Rect rc)
        {
            var bounds = GetActiveBounds();
            if (bounds.Width <= 0 || bounds.Height <= 0) return;

            double minW = Math.Max(MIN_SIZE, 120.0);
            double minH = Math.Max(MIN_SIZE, 120.0);

            if (LockAspectToMask && _maskAspect > 0)
            {
                if (minW / minH > _maskAspect) minH = minW / _maskAspect;
                else minW = minH * _maskAspect;

                double shrink = Math.Min(1.0, Math.Min(bounds.Width / minW, bounds.Height / minH));
                minW *= shrink; minH *= shrink;
            }

            double w = Math.Max(rc.Width, minW);
            double h = Math.Max(rc.Height, minH);
            double x = rc.Left;
            double y = rc.Top;

            if (x < bounds.Left) x = bounds.Left;
            if (y < bounds.Top) y = bounds.Top;
            if (x + w > bounds.Right) x = bounds.Right - w;
            if (y + h > bounds.Bottom) y = bounds.Bottom - h;
            if (w > bounds.Width) w = bounds.Width;
            if (h > bounds.Height) h = bounds.Height;

            // The second clamp is needed because capping w or h above can leave the earlier
            // position outside the bounds.
            x = Math.Max(bounds.Left, Math.Min(x, bounds.Right - w));
            y = Math.Max(bounds.Top, Math.Min(y, bounds.Bottom - h));

            var target = new Rect(x, y, w, h);
            _prCropMask.RectInterior = target;
            SetThumbs(target);
            NotifyCropChangedCoalesced();
        }



        #endregion



        static Point CornerTopLeft(Rect r) => new Point(r.Left, r.Top);
        static Point CornerTopRight(Rect r) => new Point(r.Right, r.Top);
        static Point CornerBottomLeft(Rect r) => new Point(r.Left, r.Bottom);
        static Point CornerBottomRight(Rect r) => new Point(r.Right, r.Bottom);


        /// <summary>
        /// The anchor is the corner opposite the dragged one; HandleThumb calls this only for
        /// corner kinds, after the edge branch has returned.
        /// </summary>
        private (Point anchor, Point target) GetAnchorAndTarget(Rect r)
        {
            return _currentResize switch
            {
                ResizeKind.TopLeft => (CornerBottomRight(r), CornerTopLeft(r)),
                ResizeKind.TopRight => (CornerBottomLeft(r), CornerTopRight(r)),
                ResizeKind.BottomLeft => (CornerTopRight(r), CornerBottomLeft(r)),
                ResizeKind.BottomRight => (CornerTopLeft(r), CornerBottomRight(r)),
                _ => (CornerTopLeft(r), CornerBottomRight(r))
            };
        }




        /// <summary>
        /// Builds the box from anchor to rawTarget and, when aspect &gt; 0, shortens its longer
        /// side so the result keeps the aspect and stays inside that box. For example, anchor
        /// (0,0), target (300,100) and aspect 1.778 give a ratio of 3 &gt; 1.778, so the width
        /// becomes 177.8 and the height stays 100.
        /// </summary>
        private Rect BuildRectKeepingAspect(Point anchor, Point rawTarget, double aspect)
        {
            // sinais para não inverter direção quando passa do anchor
            double dx = rawTarget.X - anchor.X;
            double dy = rawTarget.Y - anchor.Y;

            // evita vetor zero
            if (Math.Abs(dx) < 1e-4 && Math.Abs(dy) < 1e-4) dy = 1e-4;

            double tx = rawTarget.X;
            double ty = rawTarget.Y;

            if (aspect > 0)
            {
                // Signs keep the rectangle on the same side of the anchor as the pointer, so a
                // corner dragged past the anchor builds the box on the other side.
                double sx = Math.Sign(dx); if (sx == 0) sx = 1;
                double sy = Math.Sign(dy); if (sy == 0) sy = 1;

                // começa pela maior magnitude e ajusta pelo aspecto
                double absW = Math.Abs(dx);
                double absH = Math.Abs(dy);

                // evita dividir por zero em dy
                if (absH < 1e-4) absH = 1e-4;

                // usa o limite que exceder (mantém ≤ alvo)
                if ((absW / absH) > aspect)
                    absW = absH * aspect;   // limita pela altura
                else
                    absH = absW / aspect;   // limita pela largura

                tx = anchor.X + sx * absW;
                ty = anchor.Y + sy * absH;
            }

            double left = Math.Min(anchor.X, tx);
            double top = Math.Min(anchor.Y, ty);
            double right = Math.Max(anchor.X, tx);
            double bottom = Math.Max(anchor.Y, ty);

            return new Rect(new Point(left, top), new Point(right, bottom));
        }



        /// <summary>
        /// Falls back to a zero Thickness when the adorned element is not a FrameworkElement, so
        /// BpsCrop applies no offset.
        /// </summary>
        private Thickness AdornerMargin()
        {
            var result = new Thickness(0);
            if (this.AdornedElement is FrameworkElement)
                result = ((FrameworkElement)this.AdornedElement).Margin;
            return result;
        }

        /// <summary>
        /// The ref parameter lets this assign the caller's field directly. An already built thumb
        /// is left as is, so a repeated call does not add a second child to the canvas.
        /// </summary>
        private void BuildCorner(ref CroppingAdorner.CropThumb crt, Cursor crs)
        {
            if (crt != null)
                return;
            crt = new CroppingAdorner.CropThumb(_cpxThumbWidth);
            crt.Cursor = crs;
            this._cnvThumbs.Children.Add(crt);
            Canvas.SetZIndex(crt, 3);
        }



        /// <summary>
        /// Converts units to pixels.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private System.Drawing.Point UnitsToPx(double x, double y)
        {
            return new System.Drawing.Point((int)(x * CroppingAdorner.s_dpiX / 96.0),
              (int)(y * CroppingAdorner.s_dpiY / 96.0));
        }

        /// <summary>
        /// Without these overrides, WPF would not see the mask and canvas held in _vc, and they
        /// would not render or receive input.
        /// </summary>
        protected override int VisualChildrenCount => this._vc.Count;

        protected override Visual GetVisualChild(int index) => this._vc[index];

        ResizeKind _currentResize = ResizeKind.None;

        /// <summary>
        /// Selects the move path: _currentResize becomes Move, _isResizing stays false so
        /// HandleThumb ignores deltas, and the timer starts for live updates.
        /// </summary>
        void StartMove()
        {
            _dragStartRect = _prCropMask.RectInterior;
            _dragStartMouse = Mouse.GetPosition(_cnvThumbs);
            _accDx = 0;
            _accDy = 0;

            _isDragging = true;            // o arrasto do crop
            _isResizing = false;           // garante que não está marcado como resize
            _currentResize = ResizeKind.Move;
            _liveTimer.Start();
            NotifyCropChangedCoalesced();
        }

        /// <summary>
        /// Captures the start rectangle and resets the accumulators for HandleThumb. For edges,
        /// only the matching flag is set: Right sets _resizeToRight, Left sets neither.
        /// </summary>
        void StartResize(ResizeKind kind)
        {
            _dragStartRect = _prCropMask.RectInterior;
            _dragStartMouse = Mouse.GetPosition(_cnvThumbs);
            _accDx = _accDy = 0;

            _resizeToRight = kind == ResizeKind.TopRight ||
                             kind == ResizeKind.BottomRight ||
                             kind == ResizeKind.Right;

            _resizeToDown = kind == ResizeKind.BottomLeft ||
                            kind == ResizeKind.BottomRight ||
                            kind == ResizeKind.Bottom;

            _isDragging = true;     // enquanto estiver arrastando algo
            _isResizing = true;     // e mais especificamente resize
            _currentResize = kind;  // Top, Left, BottomRight, etc.

            if (!_liveTimer.IsEnabled)
                _liveTimer.Start();

            // notifica imediatamente o início do resize
            NotifyCropChangedCoalesced();
        }

        /// <summary>
        /// Sends one final coalesced CropChanged, and releases mouse capture only if the thumb
        /// canvas holds it.
        /// </summary>
        void EndResize()
        {
            _isDragging = false;
            _isResizing = false;
            _currentResize = ResizeKind.None;

            if (!LivePreviewAlways) _liveTimer.Stop();

            // final “definitivo”
            NotifyCropChangedCoalesced();

            // se você capturou o mouse em algum ponto, solta aqui
            if (Mouse.Captured == _cnvThumbs)
                Mouse.Capture(null);
        }

        /// <summary>
        /// Clipping adorner thumbs.
        /// </summary>
        private class CropThumb : Thumb
        {
            /// <summary>
            /// Draws itself in OnRender as a filled _cpx × _cpx square at its own origin.
            /// </summary>
            private int _cpx;

            internal CropThumb(int cpx) => this._cpx = cpx;

            protected override Visual GetVisualChild(int index) => null;

            protected override void OnRender(DrawingContext drawingContext)
            {
                var size = new Size(this._cpx, this._cpx);
                var rect = new Rect(new System.Windows.Point(0, 0), size);
                var solidColorBrush = new SolidColorBrush(Color.FromRgb(90, 161, 159));
                drawingContext.DrawRoundedRectangle(solidColorBrush,
                  new System.Windows.Media.Pen(solidColorBrush, 2.0), rect, 0.0, 0.0);
            }



            /// <summary>
            /// Offsets by half the size so the square is centred on (x, y). The division is integer
            /// division, so with _cpx 6 the offset is 3.
            /// </summary>
            internal void SetPos(double x, double y)
            {
                Canvas.SetTop(this, y - (this._cpx / 2));
                Canvas.SetLeft(this, x - (this._cpx / 2));
            }
        }




        #region Dependency Property



        /// <summary>
        /// Registered as bubbling, so ancestors of the adorner in the visual tree can handle
        /// CropChanged too.
        /// </summary>
        public static readonly RoutedEvent CropChangedEvent = EventManager.RegisterRoutedEvent(
            "CropChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(CroppingAdorner));





        #endregion

        bool _raiseScheduled = false;
        /// <summary>
        /// The first call queues one raise at Render priority and sets the flag. Later calls return
        /// at once until that queued action clears the flag, so many deltas within one dispatcher
        /// pass produce a single CropChanged.
        /// </summary>
        void NotifyCropChangedCoalesced()
        {
            if (_raiseScheduled) return;
            _raiseScheduled = true;
            // dispara depois de todo layout de providers/bindings do frame atual
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _raiseScheduled = false;
                this.RaiseEvent(new RoutedEventArgs(CroppingAdorner.CropChangedEvent, this));
            }), DispatcherPriority.Render);
        }
    }
}
