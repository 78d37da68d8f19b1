/*
 * Paints a compact, single-row token view onto a SkiaSharp surface. A left text column stacks
 * issuer name, the one-time code or a tap prompt, and account name; to its right come an optional
 * round copy icon and a square timer at the right edge. OnPaintSurface derives every size from the
 * surface height and splits the width into those columns. It then either draws the prompt, or
 * draws the timer, the code or error text and, in desktop mode, the copy icon. DisplayTexts draws
 * the two name lines. Measurements, the timer rectangle and the code rectangle live in inherited
 * properties and are reused across repaints.
 */
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Models;
using SkiaSharp;
using SkiaSharp.Views.Mac;

namespace Ralmefen.SafeId.Authenticator.Mc.Custom
{
    public class CircleProgressWithText : CircleProgress
    {
        /// <summary>
        /// Set only through the second constructor; when true, the copy icon is drawn.
        /// </summary>
        private bool _isDesktop;
        /// <summary>
        /// Spacing between columns. The initial 5 and the constructor's 10 are replaced on each
        /// paint by half the issuer band height.
        /// </summary>
        private float Gap = 5;
        /// <summary>
        /// Passes 4 to the base and leaves _isDesktop false.
        /// </summary>
        public CircleProgressWithText() : base(4)
        {
            _isDesktop = false;
            Gap = 10;
            StrokeWidth = 5;
        }
        /// <summary>
        /// Because isDesktop has a default, a call with no arguments binds to the parameterless
        /// constructor above. This one is chosen when an argument is given, and it forwards that
        /// argument to the base.
        /// </summary>
        public CircleProgressWithText(bool isDesktop = false) : base(4, false, isDesktop)
        {
            _isDesktop = isDesktop;
            Gap = 10;
            StrokeWidth = 5;
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear(AppDelegate.ThemeId == 1 ? SKColor.Parse("#2C2C2C") : SKColor.Parse("#E5E5E5"));

            if (Token?.Token is null) return;

            var height = e.Info.Height;
            var width = e.Info.Width;

            // Vertical split is 22.5% issuer, 55% code and 22.5% account, and the timer is a
            // square as wide as the code band is high. At 400×100 that is 22.5, 55 and 22.5 pixels
            // and a 55-pixel timer.
            var issuerNameHeight = height * 0.225f;
            var otpTextHeight = height * 0.55f;
            var accountNameHeight = height * 0.225f;
            var timerWidth = otpTextHeight;

            // Sizes scale with height: at 100 pixels the copy button is 44, icon strokes 1.1, ring
            // stroke 2.75, Gap 11.25, and both paddings 4.5.
            var copyButtonSize = otpTextHeight * 0.8f;
            var restrictedWidth = otpTextHeight * 0.02f;
            StrokeWidth = otpTextHeight * 0.05f;
            Gap = issuerNameHeight * 0.5f;
            CopyButtonPadding = issuerNameHeight * 0.2f;
            Padding = issuerNameHeight * 0.2f;

            // The text column is what remains after the timer, the copy button and two gaps: 400 -
            // 55 - 44 - 22.5 = 278.5. The button's space is reserved even when the icon is not
            // drawn.
            var textAreaWidth = width - timerWidth - copyButtonSize - Gap * 2;
            // Runs after StrokeWidth is recomputed, so it receives this paint's value.
            SetupSandClockStrokes(StrokeWidth);
            // Prompt branch: the names are drawn first, then the prompt or expiry text,
            // left-aligned from x = 0 in the code band.
            if (!ShouldDisplayOtp)
            {
                DisplayTexts(canvas, issuerNameHeight, otpTextHeight, accountNameHeight, width);

                using (var tapTextPath = new SKPath())
                {
                    var tapTxtHeight = otpTextHeight * 0.4f;

                    using (var textPaint = new SKPaint()
                    {
                        Style = SKPaintStyle.Fill,
                        TextSize = tapTxtHeight,
                        Color = NSColorHelper.FromHex(AppStyles.GetAppTextColor(AppDelegate.ThemeId)).ToSKColor(),
                        TextAlign = SKTextAlign.Left,
                        IsAntialias = true
                    })
                    {
                        // The prompt may use the full width less four paddings, including the
                        // timer column, because this method draws no timer in this branch.
                        var (h, c, b) = MeasaureText(textPaint, width - Padding * 4, MeasuredTapToDisplayHeight,
                     MeasuredTapToDisplayCenter, TokenNotExpired ? TapToDisplayText : TokenExpiredText, 10);
                        tapTxtHeight = h;
                        if (b)
                        {
                            MeasuredTapToDisplayHeight = h;
                            MeasuredTapToDisplayCenter = c;
                        }
                        tapTextPath.MoveTo(0, (issuerNameHeight + otpTextHeight / 2f) - (c));
                        tapTextPath.LineTo(width - Padding / 2f, (issuerNameHeight + otpTextHeight / 2f) - (c));
                        canvas.DrawTextOnPath(TokenNotExpired ? TapToDisplayText : TokenExpiredText, tapTextPath, SKPoint.Empty, textPaint);

                    }
                }

            }
            else
            {
                //Display Counter based on Sand clock logic
                if (TimerInitialDimentions.IsEmpty)
                {
                    // The timer rectangle is built once while it is empty. Its left edge is text
                    // column + copy button + two gaps (278.5 + 44 + 22.5 = 345 in the example), so
                    // its right edge reaches the surface edge at 400, and it spans the code band
                    // vertically.
                    var timerLeft = textAreaWidth + copyButtonSize + Gap + Gap;
                    TimerInitialDimentions = new SKRect(timerLeft, issuerNameHeight, timerLeft + timerWidth, issuerNameHeight + otpTextHeight);
                }
                DrawTimer(TimerInitialDimentions.Left, TimerInitialDimentions.Top, TimerInitialDimentions.Width, TimerInitialDimentions.Height, canvas, 1.5f);

                if (!string.IsNullOrEmpty(OtpText))
                {
                    using (var OTPtextPath = new SKPath())
                    {
                        var otpTxtHeight = otpTextHeight * 0.85f;

                        using (var textPaint = new SKPaint()
                        {
                            Style = SKPaintStyle.Fill,
                            TextSize = otpTxtHeight,
                            Color = NSColorHelper.FromHex(AppStyles.GetAppTextColor(AppDelegate.ThemeId)).ToSKColor(),
                            TextAlign = SKTextAlign.Left,
                            IsAntialias = true
                        })
                        {
                            // Size is fitted to a fixed sample rather than OtpText, so the type
                            // size does not change from one code to the next. Results go to the
                            // shared code cache only when the third value is true.
                            var (h, c, b) = MeasaureText(textPaint, textAreaWidth - Padding * 2, MeasuredOtpTextHeight, MeasuredOtpTextCenter, "0000 0000");
                            otpTxtHeight = h;
                            if (b)
                            {
                                MeasuredOtpTextHeight = h;
                                MeasuredOtpTextCenter = c;
                            }
                            // OTPTextRect is set once, while its right edge is below 1, and spans
                            // the text column within the code band.
                            if (OTPTextRect.Right < 1)
                            {
                                OTPTextRect = new SKRect(0, issuerNameHeight, textAreaWidth - Padding, issuerNameHeight + otpTextHeight);
                            }
                            OTPtextPath.MoveTo(0, (issuerNameHeight + otpTextHeight / 2f) - (c));
                            OTPtextPath.LineTo(textAreaWidth - Padding, (issuerNameHeight + otpTextHeight / 2f) - (c));
                            canvas.DrawTextOnPath(OtpText, OTPtextPath, SKPoint.Empty, textPaint);

                        }
                    }
                }
                else if (!string.IsNullOrEmpty(ErrorOTP))
                {
                    using (var OTPtextPath = new SKPath())
                    {
                        var otpTxtHeight = otpTextHeight * 0.75f;

                        using (var textPaint = new SKPaint()
                        {
                            Style = SKPaintStyle.Fill,
                            TextSize = otpTxtHeight,
                            Color = NSColorHelper.FromHex(AppStyles.GetAppTextColor(AppDelegate.ThemeId)).ToSKColor(),
                            TextAlign = SKTextAlign.Left,
                            IsAntialias = true
                        })
                        {

                            // Error text is sized from a longer sample and writes to the same
                            // cache as the code.
                            var (h, c, b) = MeasaureText(textPaint, textAreaWidth - Padding * 2, MeasuredOtpTextHeight, MeasuredOtpTextCenter, "0000 00000");
                            otpTxtHeight = h;
                            if (b)
                            {
                                MeasuredOtpTextHeight = h;
                                MeasuredOtpTextCenter = c;
                            }
                            // The baseline uses the surface midline, which matches the code band's
                            // midline: 22.5 + 55 / 2 = 50 at height 100. The division is integer,
                            // so at odd heights the line sits half a pixel higher.
                            OTPtextPath.MoveTo(0, (height / 2) - (c));
                            OTPtextPath.LineTo(textAreaWidth - Padding, (height / 2) - (c));
                            canvas.DrawTextOnPath(ErrorOTP, OTPtextPath, SKPoint.Empty, textPaint);

                        }
                    }
                }

                DisplayTexts(canvas, issuerNameHeight, otpTextHeight, accountNameHeight, width);
                // The copy icon is drawn only in desktop mode, between the text column and the
                // timer.
                if (_isDesktop)
                {
                    // The icon origin is (text column + Gap + copy padding, 1.5 × issuer band),
                    // and its size is (button - issuer band, code band - issuer band). In the
                    // example that is (294.25, 33.75) and 21.5×32.5.
                    var shape = GetSVGIconData(SvgItem.Copy, textAreaWidth + Gap + CopyButtonPadding, issuerNameHeight * 1.5f, new SKSize(copyButtonSize - issuerNameHeight, otpTextHeight - issuerNameHeight));

                    if (shape != null)
                    {
                        using (var paint = new SKPaint()
                        {
                            Style = SKPaintStyle.Fill,
                            Color = NSColorHelper.FromHex(AppStyles.AppPrimaryColor).ToSKColor(),
                            IsAntialias = true
                        })
                        {
                            // The filled circle has the copy button's diameter (radius 22 here)
                            // and is centered on CopyButtonRect. The icon outlines are then
                            // stroked over it in white.
                            canvas.DrawCircle(CopyButtonRect.MidX, CopyButtonRect.MidY, copyButtonSize / 2, paint);
                        }


                        using (var svgPaint = new SKPaint()
                        {
                            Style = SKPaintStyle.Stroke,
                            Color = NSColorHelper.FromHex("#FFFFFF").ToSKColor(),
                            StrokeWidth = restrictedWidth
                        })
                        {
                            for (var i = 0; i < shape.Count; i++)
                            {
                                canvas.DrawPath(shape[i], svgPaint);
                            }
                        }
                    }
                }
                
                

            }
            // The base paint runs after this class's drawing in both branches; the early return
            // for a missing token skips it.
            base.OnPaintSurface(e);
        }

        /// <summary>
        /// Draws the issuer and account lines left-aligned in the top and bottom bands. Both calls
        /// pass the full surface width as textAreaWidth, so each line is fitted to the whole width
        /// less Padding, timer column included.
        /// </summary>
        protected void DisplayTexts(SKCanvas canvas, float issuerTextHeight, float otpTextHeight, float accountNameHeight, int textAreaWidth)
        {
            // The issuer line uses IssuerNameCmbCleared and does not depend on a logo.
            if (!string.IsNullOrEmpty(IssuerNameCmbCleared))
            {
                using (var issuerNameTextPath = new SKPath())
                {
                    var issuerNameTextHeight = issuerTextHeight * 0.7f;

                    using (var textPaint = new SKPaint()
                    {
                        Style = SKPaintStyle.Fill,
                        TextSize = issuerNameTextHeight,
                        Color = NSColorHelper.FromHex(AppStyles.GetAppTextColorDetail(AppDelegate.ThemeId)).ToSKColor(),
                        TextAlign = SKTextAlign.Left,
                        IsAntialias = true
                    })
                    {
                        var (h, c, b) = MeasaureText(textPaint, textAreaWidth - Padding, MeasuredIssuerTextHeight,
                     MeasuredIssuerCenter, IssuerNameCmbCleared);
                        issuerNameTextHeight = h;
                        if (b)
                        {
                            MeasuredIssuerTextHeight = h;
                            MeasuredIssuerCenter = c;
                        }
                        // The issuer baseline is the top band's midline minus c; that midline is
                        // 11.25 at height 100.
                        issuerNameTextPath.MoveTo(0, (issuerTextHeight / 2f) - (c));
                        issuerNameTextPath.LineTo(textAreaWidth - Padding, (issuerTextHeight / 2f) - (c));
                        canvas.DrawTextOnPath(IssuerNameCmbCleared, issuerNameTextPath, SKPoint.Empty, textPaint);


                    }
                }
            }
            if (!string.IsNullOrEmpty(AccountNameCleared))
            {
                using (var accountNameTextPath = new SKPath())
                {
                    var accountNameTextHeight = accountNameHeight * 0.7f;
                    using (var textPaint = new SKPaint()
                    {
                        Style = SKPaintStyle.Fill,
                        TextSize = accountNameTextHeight,
                        Color = NSColorHelper.FromHex(AppStyles.GetAppTextColorDetail(AppDelegate.ThemeId)).ToSKColor(),
                        TextAlign = SKTextAlign.Left,
                        IsAntialias = true
                    })
                    {

                        var (h, c, b) = MeasaureText(textPaint, textAreaWidth - Padding, MeasuredAccountNameTextHeight,
                             MeasuredAccountNameCenter, AccountNameCleared);
                        accountNameTextHeight = h;
                        if (b)
                        {
                            MeasuredAccountNameTextHeight = h;
                            MeasuredAccountNameCenter = c;
                        }
                        // The account baseline is the bottom band's midline minus c: 22.5 + 55 +
                        // 11.25 = 88.75 at height 100.
                        accountNameTextPath.MoveTo(0, (issuerTextHeight + otpTextHeight + accountNameHeight / 2f) - (c));
                        accountNameTextPath.LineTo(textAreaWidth - Padding, (issuerTextHeight + otpTextHeight + accountNameHeight / 2f) - (c));
                        canvas.DrawTextOnPath(AccountNameCleared, accountNameTextPath, SKPoint.Empty, textPaint);

                    }
                }
            }

        }
    }
}
