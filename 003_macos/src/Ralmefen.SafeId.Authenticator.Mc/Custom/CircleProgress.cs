using System;
using Foundation;
using AppKit;
using CoreFoundation;
using static OtpNet.Totp;
using OtpNet;
using System.Collections.Generic;
using SkiaSharp;
using SkiaSharp.Views.Mac;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Base.ItemViewModels;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Helpers;
using OtpType = Ralmefen.SafeId.Base.Models.OtpType;

namespace Ralmefen.SafeId.Authenticator.Mc.Custom
{
    public abstract class CircleProgress : SKCanvasView
    {
        #region Private member fields
        private const long UnixEpochTicks = 621355968000000000L;
        private const long TicksToSeconds = 10000000L;
        private Totp _totp;
        private Hotp _hotp;
        private string _otpText;
        private bool _shouldDisplayOtp;
        /// <summary>
        /// Using this to store time when added to counters for a visually appealing animation
        /// Increment -> shows black circle
        /// Initially the value will be zero
        /// Timer will check count between this and DateTime.Now and increase the size of the Black circle by time passed
        /// </summary>
        private DateTime _lastHOTPGeneratedTime;
        private long _lastHotpCounter;
        private SandClock _sandClock;
        private long _lastWindow;
        /// <summary>
        /// Copy icons path when drawn once will get stored here to keep performance
        /// </summary>
        private List<SKPath> _copyIconPaths;
        private List<SKPath> _refreshIconPaths;
        private bool _heroMode;
        private int _lastSkiaWidth;
        private int _lastSkiaHeight;
        private int _clickCount; //this is to distinguish single and double click events
        private bool _isDesktop;
        private float _previousWidth;
        private NSTimer _clickTimer;
        private TokenDisplayItem _tokenDisplayItem; //this is model class
        private NSTimer _animationTimer; //timer that animates the hourclass(sand)
        #endregion

        #region Public member fields
        /// <summary>
        /// Padding from left and right edge ie width, then padding from top and bottom edge ie if the width is bigger than the height,
        /// height - padding wll be used.
        /// </summary>
        public float Padding = 10f;
        /// <summary>
        /// Padding from left and right edge ie width. All the drawn items will have this padding + ForwardPadding around the OtpItemView
        /// </summary>
        public float CopyButtonPadding = 5f;
        public readonly int CopyButtonPaddingCircle = 20;
        /// <summary>
        /// Maximum stroke width for the timer
        /// </summary>
        protected float StrokeWidth = 10f;
        protected float TapToDisplayDivide = 5f;
        protected int TextMaxLength { get; private set; } = 60;
        #endregion

        #region Private constants
        private long _displayTimeValidTill = -1;
        private float _messuredTextHeight = -1;
        private float _issuerTextHeight = -1;
        private float _accountNameTextHeight = -1;
        private float _orgTextHeight = -1;
        private float _measuredTapToDisplayHeight = -1;
        #endregion

        #region Constructor
        public CircleProgress(int clockStrokeWidth, bool heroMode = false, bool isDesktop = false)
        {
            _sandClock = new SandClock(clockStrokeWidth);
            _heroMode = heroMode;
            _isDesktop = isDesktop;
            CopyButtonPadding = 20;
            CopyButtonPaddingCircle = 10;
        }
        #endregion

        #region SandClock related function
        protected void SetupSandClockStrokes(float strokeWidth)
        {
            _sandClock.StrokeWidth = strokeWidth * 0.6f;
            _sandClock.OuterStrokeWidth = strokeWidth * 0.8f;
            _sandClock.GapWithOutline = _sandClock.StrokeWidth * 0.5f;
        }

        private void OnCanvasViewPaintSurface(object sender, SKPaintGLSurfaceEventArgs e)
        {

        }
        #endregion

        #region Public Properties
        protected static string TapToDisplayText { get; private set; }

        protected static string TokenExpiredText { get; private set; }

        protected SKRect TimerDimentions { get; set; }

        protected SKRect TimerInitialDimentions { get; set; }

        protected SKRect CopyButtonRect { get; set; }//copy button clickable area

        protected SKRect OTPTextRect { get; set; }//Otp text clickable area

        protected string ErrorOTP { get; set; }//Show when any error occurs during show of the otp

        protected string ErrorMessage { get; set; }//Exception while showing the otp. Display this to copy the otp
        protected string OtpText { get => _otpText; }//Otp can be null or empty and copy button shows ErrorOTP on clipboard on copy

        protected bool TokenNotExpired { get; private set; }

        protected bool DisplayOrgnasationName { get; set; }
        protected bool ShouldDisplayOtp
        {
            get
            {
                if (_shouldDisplayOtp)
                {
                    if (Token?.Token?.Decrypted == true) //if otp is available and not encrypted
                    {
                        if (Token?.Token?.ServerOTPVerified == true) // If the server verified the otp. I mean the user verified the user can view the otp on the screen. Not permenently
                        {
                            return TokenNotExpired;//Token is non expiring OR it's expiry date is greater than today or user verified using fingerprint
                        }
                    }
                }
                return false;
            }
        }

        protected float MeasuredOtpTextHeight { get => _messuredTextHeight; set => _messuredTextHeight = value; }
        protected float MeasuredOtpTextCenter { get; set; }

        protected float MeasuredTapToDisplayHeight { get => _measuredTapToDisplayHeight; set => _measuredTapToDisplayHeight = value; }

        protected float MeasuredTapToDisplayCenter { get; set; }
        protected float MeasuredIssuerTextHeight { get => _issuerTextHeight; set => _issuerTextHeight = value; }

        protected float MeasuredIssuerCenter { get; set; }

        protected float MeasuredAccountNameTextHeight { get => _accountNameTextHeight; set => _accountNameTextHeight = value; }

        protected float MeasuredAccountNameCenter { get; set; }
        protected float MeasuredOrgTextHeight { get => _orgTextHeight; set => _orgTextHeight = value; }

        protected float MeasuredOrgCenter { get; set; }
        protected string AccountNameCleared { get; set; }
        protected string IssuerNameCmbCleared { get; set; }
        protected string IssuerNameCleared { get; set; }
        protected string OrgNameCleared { get; set; }
        #endregion

        #region Model class Object
        public TokenDisplayItem Token
        {
            get => _tokenDisplayItem;
            set { _tokenDisplayItem = value; CheckAnimationLoop(_tokenDisplayItem); }
        }
        #endregion

        #region Inherited method overrides - Mouse Down or Touch Up
        public override void MouseDown(NSEvent theEvent)
        {
            if (this.Token?.Token == null)
            {
                return;
            }
            if (ShouldDisplayOtp)//already we have otp no verification is required(ServerOTPVerified = true) or user verified using fingerprint
            {
                if (_clickCount < 1)//First Mouse down event. _clickCount will get 'Zero' only once after the dully of timer
                {
                    TimeSpan interval = new TimeSpan(0, 0, 0, 0, 500); //keeping 500 ms delay (0.5 sec)
                    _clickTimer = NSTimer.CreateRepeatingScheduledTimer(interval, delegate (NSTimer timer)
                    {
                        ClickHandle(theEvent);//Execute after 500 ms
                        timer.Invalidate();//Unload the timer to stop the Timer event
                    });
                }
                //All other mouse down  events will get executed without timer restriction,so that we can increase _clickCount.
                _clickCount += 1;
                return;
            }
            else if (!TokenNotExpired)//If token expired
            {
                _clickCount = 0;
                return;
            }
            //This will be invoked if there is a multiple pin displayable (min 5) items for paid version. If there is only one pin, dob, password question this wont be called (refer LoadCardContent)
            //now prompt for password to decrypt original token using TapVerifiedCallback cb
            //yeah this will be invoked after pressing its corresponding card
            Token.TokenTapCallback?.Invoke(Token.Token, new Action<TokenModel, bool>(TapVerifiedCallback));
            _clickCount = 0;
        }

        /// <summary>
        /// Timer executes this method on first mousedown event after 0.5 seconds. Which means either we can ignore single mouse down in recusion by not setting the _clickCount to zero.
        /// But if the second click didn't occured within 0.5 sec, we should ignore the first click
        /// </summary>
        private void ClickHandle(NSEvent e)
        {
            var scaleFactor = (nfloat)_lastSkiaWidth / Frame.Width;
            var bounds = ConvertRectToView(Bounds, null);
            var locationX = (e.LocationInWindow.X - bounds.X) * scaleFactor;
            var locationY = (Frame.Height + bounds.Y - e.LocationInWindow.Y) * scaleFactor;
            if (_clickCount <= 1)//single click
            {
                //copy the otp
                if (locationX > this.CopyButtonRect.Left)
                {
                    if (locationX < this.CopyButtonRect.Right)
                    {
                        if (_isDesktop || (locationY > this.CopyButtonRect.Top && locationY < this.CopyButtonRect.Bottom))
                        {
                            this.Token.OtpCopyCallback((
                                string.IsNullOrEmpty(OtpText) ? ErrorMessage : OtpText));
                        }
                    }
                }
                _clickCount = 0;
                return;
            }
            //this is double click. On iOS should be tapping twice
            //copy the otp
            var otpTextCopied = false;
            if (locationX > this.OTPTextRect.Left)
            {
                if (locationX < this.OTPTextRect.Right)
                {
                    if (_isDesktop || (locationY > this.OTPTextRect.Top && locationY < this.OTPTextRect.Bottom))
                    {
                        this.Token.OtpCopyCallback((string.IsNullOrEmpty(OtpText) ? ErrorMessage : OtpText));
                        otpTextCopied = true;
                    }
                }
            }
            if (!otpTextCopied && locationX > this.CopyButtonRect.Left)
            {
                if (locationX < this.CopyButtonRect.Right)
                {
                    if (_isDesktop || (locationY > this.CopyButtonRect.Top && locationY < this.CopyButtonRect.Bottom))
                    {
                        this.Token.OtpCopyCallback((string.IsNullOrEmpty(OtpText) ? ErrorMessage : OtpText));
                    }
                }
            }
            if (Token.Token.Type == OtpType.Hotp) //regenerate OTP if it's HOTP
            {
                if (locationX > this.TimerDimentions.Left)
                {
                    if (locationX < this.TimerDimentions.Right)
                    {
                        if (_isDesktop || (locationY > this.TimerDimentions.Top && locationY < this.TimerDimentions.Bottom))
                        {
                            GenerateNewHOTP();
                        }
                    }
                }
            }
            _clickCount = 0;
        }
        #endregion

        /// <summary>
        /// Event method when the user double clicked the HOTP token to force increase the Counter by one
        /// </summary>
        private async void GenerateNewHOTP()
        {
            int seconds = Token.Token.Period < 1 ? 30 : Token.Token.Period;
            if ((DateTime.UtcNow - _lastHOTPGeneratedTime).TotalSeconds < seconds)
            {
                return;//After each increment, the black circle has to empty fully to unload the animation. So we prevent the clicks in the meantime
            }
            _lastHOTPGeneratedTime = DateTime.UtcNow;
            var newCounter = await Token.IncrementCounterCallback?.Invoke(Token.Token);//Internally calls MainApplicationViewModel.DataStore.UpdateCounter(id, counter) the counter = value + 1 will get returned and updated to datastore
            if (newCounter > 0)
            {
                Token.Token.Counter = newCounter;
                Token.Token.LastRuntimeDataUpdatedTime = _lastHOTPGeneratedTime.Ticks;
            }
        }

        /// <summary>
        /// Check the new data incomming is for the same Token or a new Token.
        /// If the new data is the same OTP setting up, the old animation will continue, but on new time interval rather than reset to start
        /// If the new data is a new Token, animation will unload properly with a slightly different settings, but re triggers the setsneedsdisplay method;
        /// </summary>
        private void CheckAnimationLoop(TokenDisplayItem model)
        {
            _animationTimer?.Invalidate();
            if (model?.Token == null)
            {
                return;
            }
            SetupOTPMode(model.Token);
            if (string.IsNullOrEmpty(TapToDisplayText))
            {
                TapToDisplayText = TextProvider.GetValue("tap_to_display_otp");
                TokenExpiredText = TextProvider.GetValue("token_expired");
            }
            _copyIconPaths = null;
            _refreshIconPaths = null;
            _shouldDisplayOtp = model.ShouldDisplayOtp && model.Token.OtpDsp == 0;
            _lastHotpCounter = model.Token.Counter;
            _lastHOTPGeneratedTime = new DateTime(model.Token.LastRuntimeDataUpdatedTime, DateTimeKind.Utc);
            _otpText = null;
            _displayTimeValidTill = -1;
            _messuredTextHeight = -1;
            _issuerTextHeight = -1;
            _accountNameTextHeight = -1;
            _sandClock.Clear();
            OTPTextRect = SKRect.Empty;
            TimerDimentions = SKRect.Empty;
            TimerInitialDimentions = SKRect.Empty;
            //Fit the text into the available space.
            TextMaxLength = 150;
            AccountNameCleared = Token.Token.AccountName.Length > TextMaxLength ? Token.Token.AccountName.Substring(0, TextMaxLength) : Token.Token.AccountName;
            IssuerNameCmbCleared = Token.CombinedIssuer?.Length > TextMaxLength ? Token.CombinedIssuer.Substring(0, TextMaxLength) : Token.CombinedIssuer;
            IssuerNameCleared = Token.Token.Issuer?.Length > TextMaxLength ? Token.Token.Issuer.Substring(0, TextMaxLength) : Token.Token.Issuer;
            TokenNotExpired = (model.Token.TkExp < 1 || DateTime.UtcNow.Ticks < model.Token.TkExp);
            DisplayOrgnasationName = !string.IsNullOrEmpty(model.Token.OrganisationName)
                                        && (string.Compare(
                                                model.Token.OrganisationName,
                                                model.Token.Issuer,
                                                true) != 0);
            if (DisplayOrgnasationName)
            {
                OrgNameCleared = Token.Token.OrganisationName.Length > TextMaxLength ? Token.Token.OrganisationName.Substring(0, TextMaxLength) : Token.Token.OrganisationName;
            }
            else
            {
                OrgNameCleared = string.Empty;
            }
            if (_shouldDisplayOtp)
            {
                AnimationLoop();//This also sets nedsdisplayinrect every 33 ms
            }
            else
            {
                SetNeedsDisplayInRect(Bounds);
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            _lastSkiaWidth = e.Info.Width;
            _lastSkiaHeight = e.Info.Height;
            if (e.Info.Width - _previousWidth > 1 || e.Info.Width - _previousWidth < -1)
            {//Make sure to fit the text view on width only if we recieve more than 1 pt width change
                _previousWidth = e.Info.Width;
                CheckAnimationLoop(Token);
            }
            //Actually before Render, this hook is provided from ViewModel
            if (Token.IsCopyRequired)
            {
                Token.IsCopyRequired = false;
                Token.OtpCopyCallback((string.IsNullOrEmpty(OtpText) ? ErrorMessage : OtpText));//This callback is needed because each token can use different encryption algorithms
                //draw it and continue the rendering
                base.OnPaintSurface(e);
                return;
            }
            base.OnPaintSurface(e);
        }

        #region Shared Methods

        /// <summary>
        /// Draw circle at location and size. Draw the clock code in the center of the circle
        /// </summary>
        /// <param name="textDivideBy"></param>
        protected void DrawTimer(float x, float y, float width, float height, SKCanvas canvas, float textDivideBy = 2f)
        {
            var radius = height > width ? width / 2f : height / 2f;
            //ignore Record outer stroke width - Draw the clock using available width - outer stroke
            //This way the strokes wont cross inner/outer circles
            //So the clock diameter will be reduced by 4 times of outer stroke .2f is for pt to pixel conversion
            radius -= StrokeWidth;
            int seconds = Token.Token.Period < 1 ? 30 : Token.Token.Period;
            int countDown;
            var animate = true;
            var color = "#304FFE";
            float sweepAngle;
            if (Token.Token.Type == OtpType.Hotp)
            {
                var secondsPast = (DateTime.UtcNow - _lastHOTPGeneratedTime).TotalSeconds;
                if (secondsPast > seconds)
                {
                    animate = false;
                    sweepAngle = 360f;
                    color = "#43A047";
                    countDown = 0;
                }
                else
                {
                    countDown = (int)(seconds - secondsPast);
                    sweepAngle = (float)(secondsPast / seconds * 360);
                }
            }
            else
            {
                countDown = seconds - (int)(((DateTime.UtcNow.Ticks - UnixEpochTicks) / TicksToSeconds) % seconds);
                sweepAngle = ((countDown - (DateTime.UtcNow.Millisecond / 1000f)) / seconds) * 360f;
            }
            GenerateOtp();

            using (var path = new SKPath())
            {
                //The bounding rectangle of an arc is the square centered at the arc's starting point - 6 oclock - Convert to 12 oclock clockwise
                //Timer will be maximum 20 Pt. 2 stroke width will occupy 10pt - 5% padding for panel = 1 Pt
                //Startpoint stroke width(total sweep arc =>circle top)    1+10 = 11
                // Total circle - mid point to 12 0' clock                 1+10 = 11
                //total                                                         = 22
                path.AddArc(
                    new SKRect(
                    x + (width / 2f) - radius,
                    y + (height / 2f) - radius,
                    x + (width / 2f) + radius,
                    y + (height / 2f) + radius),
                    -90,
                    sweepAngle);
                var strokeWidth = StrokeWidth;
                if (sweepAngle > 360 - (360 / 90) && animate)
                {
                    strokeWidth = ((360 - sweepAngle) / (360 / 90)) * StrokeWidth;
                }
                if (TimerDimentions.IsEmpty)
                {//Detect the full circle to detect the clicks inside the circle too
                    TimerDimentions = new SKRect(
                                            x + (width / 2f) - radius,
                                            y + (height / 2f) - radius,
                                            x + (width / 2f) + radius,
                                            y + (height / 2f) + radius);
                }
                //Outer circle but outer most circle
                using (var circlePaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = NSColorHelper.FromHex("#FF9800").ToSKColor(),
                    StrokeWidth = 2,
                    StrokeCap = SKStrokeCap.Round,
                    IsAntialias = true
                })
                {
                    canvas.DrawCircle(
                        new SKPoint(x + width / 2, y + height / 2),
                        radius,
                        circlePaint);
                }
                using (var arcPaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = NSColorHelper.FromHex(color).ToSKColor(),
                    StrokeWidth = strokeWidth,
                    StrokeCap = SKStrokeCap.Round,
                    IsAntialias = true
                })
                {
                    canvas.DrawPath(path, arcPaint);
                }
            }
            if (Token.Token.OtpDsp > 0)//Draw the sand clock if the user enabled to see the sand clock
            {
                //sand clock animates for the number of seconds left
                var secondsLeft = - (float) TimeSpan.FromTicks(DateTime.Now.Ticks - this._displayTimeValidTill).TotalSeconds;
                if (!_sandClock.IsSetup)
                {
                    var sandWidth = (radius * 2) * 0.35f;
                    var sandHeight = (radius * 2) * 0.6f;
                    _sandClock.Setup(
                        x + (width / 2) - (sandWidth / 2),
                        y + (height / 2) - (sandHeight / 2),
                        sandWidth,
                        sandHeight,
                        Token.Token.OtpDsp);
                }
                _sandClock.Paint(canvas, secondsLeft);//Show the time remaining
            }
            else if (Token.Token.Type == OtpType.Totp)//Draw the countdown timer
            {
                using (var path = new SKPath())
                {
                    var textSize = radius / textDivideBy;
                    var gap = textSize / 2.5f;
                    path.MoveTo((x + (width / 2)) - radius, y + (height / 2) + gap);
                    path.LineTo((x + (width / 2)) + radius, y + (height / 2) + gap);
                    using (var countDownPaint = new SKPaint
                    {
                        Style = SKPaintStyle.Fill,
                        TextSize = textSize,
                        Color = NSColorHelper.FromHex(AppStyles.GetAppTextColor(AppDelegate.ThemeId)).ToSKColor(),
                        TextAlign = SKTextAlign.Center,
                        IsAntialias = true
                    })
                    {
                        canvas.DrawTextOnPath(countDown.ToString("00"), path, SKPoint.Empty, countDownPaint);
                    }
                }
            }
            else//HOTP - Svg icon - Refresh
            {
                var svgSize = Math.Min(width, height) * 0.6f;
                var svgElements = GetSVGIconData(
                                                SvgItem.Refresh,
                                                x + (width / 2) - (svgSize / 2),
                                                y + (height / 2) - (svgSize / 2),
                                                new SKSize(svgSize, svgSize));
                if (svgElements != null)
                {
                    using (var svgPaint = new SKPaint
                    {
                        Style = SKPaintStyle.Fill,
                        Color = NSColorHelper.FromHex(AppStyles.GetAppTextColor(AppDelegate.ThemeId)).ToSKColor(),
                        IsAntialias = true
                    })
                    {
                        for (int i = 0, loopTo = svgElements.Count; i < loopTo; i++)
                        {
                            canvas.DrawPath(svgElements[i], svgPaint);
                        }
                    }
                }
            }
        }

        protected void GenerateOtp()
        {
            if (_totp == null && _hotp == null)
            {
                return;
            }
            if (Token.Token.Type == OtpType.Totp)
            {
                var window = ((DateTime.UtcNow.Ticks - UnixEpochTicks) / TicksToSeconds) / Token.Token.Period;
                if (window != _lastWindow || _otpText == null)
                {//Generate the new otp once for every duration
                    _lastWindow = window;
                    _otpText = _totp.ComputeTotp(DateTime.UtcNow);
                    _otpText = BeautifyText(_otpText);
                }
            }
            else if ((_lastHotpCounter != Token.Token.Counter) || (_otpText == null))
            {
                _lastHotpCounter = Token.Token.Counter;
                _otpText = _hotp.ComputeHOTP(Token.Token.Counter);
                _otpText = BeautifyText(_otpText);
            }
            if (_otpText == null)
            {
                ErrorOTP = "ERR002";
                return;
            }
        }

        /// <summary>
        /// Find the text size that fits inside text line: Returns Measured text size, if height and drawCenter is empty, middle of the line percentage and a boolean value to indicate that the passed height and drawCenter latest or new. If the value returned is true we need to set the height and center again for the next calls
        /// </summary>
        /// <param name="paint">Paint that has the font and stroke details. The font details will be used.</param>
        /// <param name="width">Width to fit the text</param>
        /// <param name="height">Measured height for the line</param>
        /// <param name="drawCenter">Percentage value for the middle of the line. This will be calculated based on the textsize and current y</param>
        /// <param name="text">Text for measurement</param>
        /// <param name="gap">A value + for later text size extraction</param>
        protected (float textSize, float center, bool measured) MeasaureText(SKPaint paint, float width, float height, float drawCenter, string text, float gap = 0)
        {
            if (height < 0)
            {//First time
                var bounds = SKRect.Empty;
                var measuredText = paint.MeasureText(text, ref bounds);
                //Reduce text size till you reach value less than required for the line
                while (measuredText > width - gap)//.2 is for visual appealt reason. We dont want the text to touch the box
                {
                    paint.TextSize = paint.TextSize - 2;//Reduce figure by 2 to speed up the iteration
                    measuredText = paint.MeasureText(text, ref bounds);
                }
                return (paint.TextSize, bounds.Top / 2, true);
            }
            paint.TextSize = height;//The height is the perfect text size for the new measured text. We want to use this as the text size
            return (height, drawCenter, false);
        }

        /// <summary>
        /// Parse the svg and draw with given settings: item type - Copy, Refresh
        /// </summary>
        /// <param name="itemType"></param>
        /// <param name="finalTranslationX"></param>
        /// <param name="finalTranslationY"></param>
        /// <param name="size"></param>
        protected List<SKPath> GetSVGIconData(SvgItem itemType, float finalTranslationX, float finalTranslationY, SKSize size)
        {
            if (itemType == SvgItem.Copy)
            {
                if (_copyIconPaths != null)
                {
                    return _copyIconPaths;
                }
            }
            else
            {
                if (_refreshIconPaths != null)
                {
                    return _refreshIconPaths;
                }
            }
            List<SKPath> paths = new List<SKPath>();
            var svg = Token.GetSvgCallback(itemType);
            if (svg == null)
            {
                return null;
            }
            float svgWidth = svg.Width;
            float svgHeight = svg.Height;
            if (svg?.G == null || svg.G.Count == 0)
            {
                return null;
            }
            float ratio = Math.Min(size.Width / svgWidth, size.Height / svgHeight);
            var fitScale = SKMatrix.CreateScale(ratio, ratio);
            var translationX = (size.Width - svgWidth * ratio) / 2;
            var translationY = (size.Height - svgHeight * ratio) / 2;
            foreach (var g in svg.G)
            {
                if (string.IsNullOrEmpty(g.Path.D))
                {
                    return null;
                }
                var transform = new SKMatrix();
                var scale = new SKMatrix();
                if (!string.IsNullOrEmpty(g.Transform))
                {
                    var newTransform = g.Transform.Substring(7, g.Transform.Length - 8);
                    var newTransformParams = newTransform.Split(',');
                    if (newTransformParams.Length == 6
                        && float.TryParse(newTransformParams[0], out float scaleX)
                        && float.TryParse(newTransformParams[3], out float scaleY)
                        && float.TryParse(newTransformParams[4], out float translationX1)
                        && float.TryParse(newTransformParams[5], out float translationY1))
                    {
                        scale = SKMatrix.CreateScale(scaleX, scaleY);
                        transform = SKMatrix.CreateTranslation(translationX1, translationY1);
                    }
                }
                else
                {
                    transform = SKMatrix.CreateTranslation(0, 0);
                    scale = SKMatrix.CreateScale(1, 1);
                }
                var finalTranslation = SKMatrix.CreateTranslation(finalTranslationX + translationX, finalTranslationY + translationY);
                var result = GetPathFromData(g.Path.D, transform, scale, fitScale, finalTranslation);
                paths.Add(result);
            }
            if (itemType == SvgItem.Copy)
            {
                CopyButtonRect = new SKRect(finalTranslationX + translationX, finalTranslationY + translationY, finalTranslationX + translationX + (svgWidth * ratio), finalTranslationY + translationY + (svgHeight * ratio));
                _copyIconPaths = paths;
                return _copyIconPaths;
            }
            _refreshIconPaths = paths;
            return _refreshIconPaths;
        }
        #endregion

        protected void TapVerifiedCallback(TokenModel decryptedToken, bool cancel)
        {
            if (cancel || Token?.Token == null || decryptedToken == null || Token.Token.Id != decryptedToken.Id)
            {
                return;//User doesn't want to display OTP
            }
            //By the time the user enters password and verifies identity the Token display item's Token may not be same
            SetupOTPMode(Token.Token);
            Token.Token.Secret = decryptedToken.Secret;
            Token.Token.Hostsecret = decryptedToken.Hostsecret;
            Token.Token.Decrypted = true;
            Token.Token.ServerOTPVerified = true;
            _shouldDisplayOtp = true;// After user verification, refer  CheckAnimationLoop() _shouldDisplayOtp is set
                                     //the sceeen should be refreshed,for which we need to call AnimationLoop() again as like  CheckAnimationLoop() method
            AnimationLoop();

        }
        private SKPath GetPathFromData(string path, SKMatrix transform, SKMatrix scale, SKMatrix fitScale, SKMatrix finalTranslation)
        {
            var resultPath = SKPath.ParseSvgPathData(path);
            resultPath.Transform(scale);
            resultPath.Transform(transform);
            resultPath.Transform(fitScale);
            resultPath.Transform(finalTranslation);
            return resultPath;
        }
        /// <summary>
        /// Retrieve ENUM type for HashMode
        /// </summary>
        private OtpHashMode GetOtpHashMode(OtpHash otpHash)
        {
            switch (otpHash)
            {
                case OtpHash.Sha256:
                    return OtpHashMode.Sha256;
                case OtpHash.Sha1:
                    return OtpHashMode.Sha1;
                default:
                    return OtpHashMode.Sha512;
            }
        }
        /// <summary>
        /// Add space after completion of half based on length.
        /// Types:
        /// (even)  8 to 16
        /// (odd)   9 to 13
        /// eg: Otp 123456 will be beautified to 123 456.
        /// </summary>
        private string BeautifyText(string input)
        {
            var output = string.Empty;
            for (int i = 0; i < input.Length; i++)
            {
                output = $"{output}{input[i]}";
                if (i + 1 == (input.Length / 2))
                {
                    output += " ";
                }
            }
            output = output.TrimStart();
            return output;
        }
        private void SetupOTPMode(TokenModel model)
        {
            if (string.IsNullOrEmpty(model?.Secret))
            {
                _totp = null;
                _hotp = null;
                ErrorOTP = "ERR010";
                return;
            }
            if (model.Type == OtpType.Totp)
            {
                try
                {
                    _totp = new Totp(
                                    Base32Encoding.ToBytes(model.Secret.ToUpper()),
                                    model.Period,
                                    GetOtpHashMode(model.Algorithm),
                                    model.Digits);

                }
                catch (Exception ex)
                {
                    _totp = null;
                    ErrorMessage = ExceptionUtil.GetMessage(ex);
                    ErrorOTP = "ERR003";
                }
            }
            else//HOTP panel
            {
                try
                {
                    _hotp = new Hotp(
                                Base32Encoding.ToBytes(model.Secret),
                                GetOtpHashMode(model.Algorithm),
                                model.Digits);
                }
                catch (Exception ex)
                {
                    _hotp = null;
                    ErrorMessage = ExceptionUtil.GetMessage(ex);
                    ErrorOTP = "ERR004";
                }
            }
        }

        /// <summary>
        /// Loop and show the hour-class animation
        /// </summary>
        private void AnimationLoop()
        {
            if (Token.Token.OtpDsp > 0)
            {
                _displayTimeValidTill = DateTime.Now.AddSeconds(Token.Token.OtpDsp).Ticks;
            }
            else
            {
                _displayTimeValidTill = -1;
            }
            //Time is in milliseconds - about 30 loops per second
            _animationTimer = NSTimer.CreateRepeatingScheduledTimer(new TimeSpan(0, 0, 0, 0, 33), delegate (NSTimer t)
            {
                //If the displayed time is less than current time for sandclock or not sandclock it can be after the TOTP timer colaspes
                if (_displayTimeValidTill > 0)
                {
                    if (_displayTimeValidTill < DateTime.Now.Ticks)
                    {
                        _shouldDisplayOtp = false;
                        _otpText = null;//We can unload the display. For sand clocks we can show for a pre defined time                        
                    }

                }
                DispatchQueue.MainQueue.DispatchAsync(() => { SetNeedsDisplayInRect(Bounds); });
                if (!_shouldDisplayOtp)
                {
                    _animationTimer?.Invalidate();
                }
            });
        }

        internal class SvgElement
        {
            public string Id { get; set; }
            public string Path { get; set; }
            public SKMatrix Matrix { get; set; }
        }

    }
}
