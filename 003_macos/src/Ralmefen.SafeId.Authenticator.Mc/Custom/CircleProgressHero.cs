/*
 * Paints a large, single-token view of a one-time code onto a SkiaSharp surface. The height is
 * split into stacked bands from the top: issuer name, the code or a tap prompt, account name, an
 * optional organization name, and then a timer, with a round copy icon in the bottom-right corner.
 * OnPaintSurface computes those bands and takes one of two branches. It either draws the prompt
 * (or forwards a pending magnifier request to the token's tap callback), or it draws the timer,
 * the code or error text and the copy icon. DisplayNames draws the name lines into the same bands.
 * Text measurements, the timer rectangle and the code rectangle are held in inherited properties
 * and reused across repaints.
 */
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Base.Helpers;
using Ralmefen.SafeId.Base.Models;
using SkiaSharp;
using SkiaSharp.Views.Mac;

namespace Ralmefen.SafeId.Authenticator.Mc.Custom
{
    public class CircleProgressHero : CircleProgress
    {
        /// <summary>
        /// Side length of the copy icon area; starts at 45 and is replaced on every paint that gets
        /// past the token check by 40% of the timer band height.
        /// </summary>
        private float _iconWidth;
        /// <summary>
        /// Passes 8 and true to the CircleProgress constructor. The stroke width of 10 set here is
        /// what the first paint's SetupSandClockStrokes call receives, because OnPaintSurface
        /// recalculates StrokeWidth only after that call.
        /// </summary>
        public CircleProgressHero() : base(8, true)
        {
            TapToDisplayDivide = 10;
            StrokeWidth = 10;
            _iconWidth = 45;
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            // Clearing first means the early return below still leaves a themed background;
            // ThemeId 1 selects the darker of the two fills.
            canvas.Clear(AppDelegate.ThemeId == 1 ? SKColor.Parse("#2C2C2C") : SKColor.Parse("#E5E5E5"));

            // While no token is bound nothing else is drawn, and base.OnPaintSurface is not called
            // either.
            if (Token?.Token is null) return;

            var height = e.Info.Height;
            var width = e.Info.Width;

            // Default split of the height is 45% code, 10% issuer, 10% account and 35% timer. For
            // a 300×200 surface that is 90, 20, 20 and 70 pixels.
            var otpTextHeight = height * 0.45f;
            var issuerNameHeight = height * 0.1f;
            var accountNameHeight = height * 0.1f;
            var timerHeight = height * 0.35f;
            var organizationHeight = 0f;
            var logoHeight = 0f;
            // Receives the StrokeWidth left from the constructor or the previous paint; this
            // paint's value is computed further down.
            SetupSandClockStrokes(StrokeWidth);
            // An organization line shrinks the code band to 40% and the timer to 30% to free 10%
            // for itself: 80, 20 and 60 pixels at height 200.
            if (DisplayOrgnasationName)
            {
                otpTextHeight = height * 0.4f;
                organizationHeight = height * 0.1f;
                timerHeight = height * 0.3f;
            }

            // Without a logo the issuer band drops to 0. Its 10% becomes a top offset for the
            // timer (logoHeight) only when there is no organization band, and the timer goes back
            // to 35% even if the organization branch had lowered it.
            if (string.IsNullOrEmpty(Token.Token.Applogo))
            {
                logoHeight = organizationHeight < 0.01f ? issuerNameHeight : 0;
                issuerNameHeight = 0;
                timerHeight = height * 0.35f;
            }
            // The timer band is capped at 40% of the width. On a 300×200 surface it stays 70 (cap
            // 120); on a 100×200 surface it drops from 70 to 40.
            var maxTimerHeight = width * 0.4f;
            if (timerHeight > maxTimerHeight)
                timerHeight = maxTimerHeight;
            // Stroke, copy padding and icon sizes follow the timer band: at 70 pixels that gives
            // icon strokes 0.7, ring stroke 2.1, copy padding 3.5 and icon width 28. Padding is
            // 10% of the account band, which is 2 at height 200.
            var restrictedWidth = timerHeight * 0.01f;
            StrokeWidth = timerHeight * 0.03f;
            CopyButtonPadding = timerHeight * 0.05f;
            Padding = accountNameHeight * 0.1f;
            _iconWidth = timerHeight * 0.4f;

            // Prompt branch: the code is hidden, so a tap prompt or an expiry text goes into the
            // code band and no timer is drawn here.
            if (!ShouldDisplayOtp)
            {
                // The flag is cleared before the callback so a pending request is forwarded once.
                // This frame then skips the names and the prompt and only runs the base paint.
                if (Token.IsMagnifierRequired)
                {
                    Token.IsMagnifierRequired = false;
                    Token?.TokenTapCallback(Token.Token, TapVerifiedCallback);
                    base.OnPaintSurface(e);
                    return;
                }

                DisplayNames(canvas, width, otpTextHeight, issuerNameHeight, accountNameHeight, organizationHeight);

                using (var tapTextPath = new SKPath())
                {
                    var tapTxtHeight = otpTextHeight * 0.4f;

                    using (var textPaint = new SKPaint()
                    {
                        Style = SKPaintStyle.Fill,
                        TextSize = tapTxtHeight,
                        Color = NSColorHelper.FromHex(AppStyles.GetAppTextColor(AppDelegate.ThemeId)).ToSKColor(),
                        TextAlign = SKTextAlign.Center,
                        IsAntialias = true
                    })
                    {
                        // The text is fitted into the width less four paddings. The previous
                        // measurement is passed in, and the results are written back only when the
                        // third return value is true, so an earlier size is reused otherwise.
                        var (h, c, b) = MeasaureText(textPaint, width - Padding * 4, MeasuredTapToDisplayHeight,
                                     MeasuredTapToDisplayCenter, TokenNotExpired ? TapToDisplayText : TokenExpiredText, 15);
                        tapTxtHeight = h;
                        if (b)
                        {
                            MeasuredTapToDisplayHeight = h;
                            MeasuredTapToDisplayCenter = c;
                        }
                        // A horizontal path serves as the baseline: the code band's midline
                        // (issuer band plus half the code band) minus the returned offset c, with
                        // the centered text laid along it.
                        tapTextPath.MoveTo(Padding / 2f, (issuerNameHeight + otpTextHeight / 2f) - (c));
                        tapTextPath.LineTo(width - Padding / 2f, (issuerNameHeight + otpTextHeight / 2f) - (c));
                        e.Surface.Canvas.DrawTextOnPath(TokenNotExpired ? TapToDisplayText : TokenExpiredText, tapTextPath, SKPoint.Empty, textPaint);
                    }
                }

            }
            else
            {
                //Display Counter based on Sand clock logic
                if (TimerInitialDimentions.IsEmpty)
                {
                    // The timer rectangle is computed only while TimerInitialDimentions is empty
                    // and is reused on later paints. It sits below every text band plus Padding
                    // and the no-logo offset. With a logo and no organization at 300×200, the top
                    // is 20+90+20+0+2+0 = 132 and the height is 70-2 = 68.
                    var timerTop = issuerNameHeight + otpTextHeight + accountNameHeight + organizationHeight + Padding + logoHeight;
                    TimerInitialDimentions = new SKRect(0, timerTop, width, timerTop + timerHeight - Padding);
                }
                DrawTimer(TimerInitialDimentions.Left, TimerInitialDimentions.Top, TimerInitialDimentions.Width, TimerInitialDimentions.Height, canvas, 2);

                // The code is drawn when present; otherwise ErrorOTP, if set, takes the same band.
                if (!string.IsNullOrEmpty(OtpText))
                {
                    using (var OTPtextPath = new SKPath())
                    {
                        var otpTxtHeight = otpTextHeight * 0.75f;

                        using (var textPaint = new SKPaint()
                        {
                            Style = SKPaintStyle.Fill,
                            TextSize = otpTxtHeight,
                            Color = NSColorHelper.FromHex(AppStyles.GetAppTextColor(AppDelegate.ThemeId)).ToSKColor(),
                            TextAlign = SKTextAlign.Center,
                            IsAntialias = true
                        })
                        {
                            // The code is fitted into the width left of the copy icon, less four
                            // paddings, using its own measurement cache.
                            var (h, c, b) = MeasaureText(textPaint, width - _iconWidth - Padding * 4, MeasuredOtpTextHeight,
                                MeasuredOtpTextCenter, OtpText);
                            otpTxtHeight = h;
                            if (b)
                            {
                                MeasuredOtpTextHeight = h;
                                MeasuredOtpTextCenter = c;
                            }
                            // OTPTextRect is set once, on a paint where its right edge is still
                            // below 1, and spans the code band left of the icon.
                            if (OTPTextRect.Right < 1)
                            {
                                OTPTextRect = new SKRect(0, issuerNameHeight, width - _iconWidth - Padding * 3, issuerNameHeight + otpTextHeight);
                            }
                            OTPtextPath.MoveTo(Padding, (issuerNameHeight + otpTextHeight / 2f) - (c));
                            OTPtextPath.LineTo(width - Padding, (issuerNameHeight + otpTextHeight / 2f) - (c));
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
                            TextAlign = SKTextAlign.Center,
                            IsAntialias = true
                        })
                        {

                            // Error text is sized from a fixed sample string rather than the
                            // message, and it reads and writes the same cache as the code.
                            var (h, c, b) = MeasaureText(textPaint, width - _iconWidth - Padding * 4, MeasuredOtpTextHeight,
                               MeasuredOtpTextCenter, "0000 00000");
                            otpTxtHeight = h;
                            if (b)
                            {
                                MeasuredOtpTextHeight = h;
                                MeasuredOtpTextCenter = c;
                            }
                            // This baseline ends at the icon column's left edge, so the centered
                            // error text is centered in the area left of the icon.
                            OTPtextPath.MoveTo(Padding, (issuerNameHeight + otpTextHeight / 2f) - (c));
                            OTPtextPath.LineTo(width - _iconWidth - Padding * 3, (issuerNameHeight + otpTextHeight / 2f) - (c));
                            canvas.DrawTextOnPath(ErrorOTP, OTPtextPath, SKPoint.Empty, textPaint);

                        }
                    }
                }

                // In this branch the names are drawn after the code; in the prompt branch they are
                // drawn before it.
                DisplayNames(canvas, width, otpTextHeight, issuerNameHeight, accountNameHeight, organizationHeight);
                // The copy icon goes in the bottom-right corner. At 300×200, with icon width 28,
                // Padding 2 and copy padding 3.5, its origin is (263, 163) and its size is 21×21.
                var shape = GetSVGIconData(SvgItem.Copy, width - (_iconWidth + Padding + CopyButtonPadding * 2), height - (_iconWidth + Padding + CopyButtonPadding * 2), new SKSize(_iconWidth - CopyButtonPadding * 2, _iconWidth - CopyButtonPadding * 2));
                

                if (shape != null)
                {
                    using (var paint = new SKPaint()
                    {
                        Style = SKPaintStyle.Fill,
                        Color = NSColorHelper.FromHex(AppStyles.AppPrimaryColor).ToSKColor(),
                        IsAntialias = true
                    })
                    {
                        // A filled circle of radius icon width / 2 + copy padding (17.5 in the
                        // example) is centered on CopyButtonRect. Each icon path is then stroked
                        // over it in white at restrictedWidth.
                        canvas.DrawCircle(CopyButtonRect.MidX, CopyButtonRect.MidY, _iconWidth / 2 + CopyButtonPadding, paint);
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

                

            // The base paint runs after this class's own drawing in both branches.
            base.OnPaintSurface(e);
        }

        /// <summary>
        /// Draws the name lines centered in their bands. It must be given the band heights
        /// OnPaintSurface computed so that the lines line up with the code and the timer.
        /// </summary>
        private void DisplayNames(SKCanvas canvas, int width, float otpTextHeight, float issuerNameHeight, float accountNameHeight, float organizationHeight)
        {
            // The issuer line is skipped when there is no logo, which matches OnPaintSurface
            // setting the issuer band to 0 in that case.
            if (!string.IsNullOrEmpty(Token.Token.Applogo) && !string.IsNullOrEmpty(IssuerNameCleared))
            {

                using (var issuerNameTextPath = new SKPath())
                {
                    var issuerNameTextHeight = issuerNameHeight * 0.7f;

                    using (var textPaint = new SKPaint()
                    {
                        Style = SKPaintStyle.Fill,
                        TextSize = issuerNameTextHeight,
                        Color = NSColorHelper.FromHex(AppStyles.GetAppTextColorDetail(AppDelegate.ThemeId)).ToSKColor(),
                        TextAlign = SKTextAlign.Center,
                        IsAntialias = true
                    })
                    {
                        // Each name line keeps its own measurement cache, updated only when the
                        // third return value is true.
                        var (h, c, b) = MeasaureText(textPaint, width - Padding * 2, MeasuredIssuerTextHeight, MeasuredIssuerCenter,
                               IssuerNameCleared);
                        issuerNameTextHeight = h;
                        if (b)
                        {
                            MeasuredIssuerTextHeight = h;
                            MeasuredIssuerCenter = c;
                        }

                        // The issuer baseline is the issuer band's midline minus c; at height 200
                        // that midline is 10.
                        issuerNameTextPath.MoveTo(Padding, (issuerNameHeight / 2) - (c));
                        issuerNameTextPath.LineTo(width - Padding, (issuerNameHeight / 2) - (c));
                        canvas.DrawTextOnPath(IssuerNameCleared, issuerNameTextPath, SKPoint.Empty, textPaint);


                    }
                }
            }
            if (!string.IsNullOrEmpty(AccountNameCleared))
            {
                using (var accountNameTextPath = new SKPath())
                {
                    var accountNameTextHeight = accountNameHeight * 0.8f;

                    using (var textPaint = new SKPaint()
                    {
                        Style = SKPaintStyle.Fill,
                        TextSize = accountNameTextHeight,
                        Color = NSColorHelper.FromHex(AppStyles.GetAppTextColorDetail(AppDelegate.ThemeId)).ToSKColor(),
                        TextAlign = SKTextAlign.Center,
                        IsAntialias = true
                    })
                    {
                        var (h, c, b) = MeasaureText(textPaint, width - Padding * 2, MeasuredAccountNameTextHeight,
                               MeasuredAccountNameCenter, AccountNameCleared);
                        accountNameTextHeight = h;
                        if (b)
                        {
                            MeasuredAccountNameTextHeight = h;
                            MeasuredAccountNameCenter = c;
                        }
                        // The account line sits below the issuer and code bands. At 300×200 with a
                        // logo, its midline is 20+90+10 = 120.
                        accountNameTextPath.MoveTo(Padding, (issuerNameHeight + otpTextHeight + accountNameHeight / 2f) - (c));
                        accountNameTextPath.LineTo(width - Padding, (issuerNameHeight + otpTextHeight + accountNameHeight / 2f) - (c));
                        canvas.DrawTextOnPath(AccountNameCleared, accountNameTextPath, SKPoint.Empty, textPaint);

                    }
                }
            }
            if (DisplayOrgnasationName)
            {
                using (var orgNameTextPath = new SKPath())
                {
                    // The organization line uses the secondary detail color in the band below the
                    // account line, and it is drawn whenever DisplayOrgnasationName is set.
                    var organizationTextHeight = organizationHeight * 0.8f;

                    using (var textPaint = new SKPaint()
                    {
                        Style = SKPaintStyle.Fill,
                        TextSize = organizationTextHeight,
                        Color = NSColorHelper.FromHex(AppStyles.GetAppTextColorDetailSecondary(AppDelegate.ThemeId)).ToSKColor(),
                        TextAlign = SKTextAlign.Center,
                        IsAntialias = true
                    })
                    {
                        var (h, c, b) = MeasaureText(textPaint, width - Padding * 2, MeasuredOrgTextHeight, MeasuredOrgCenter, OrgNameCleared);
                        organizationTextHeight = h;
                        if (b)
                        {
                            MeasuredOrgTextHeight = h;
                            MeasuredOrgCenter = c;
                        }
                        orgNameTextPath.MoveTo(Padding, (issuerNameHeight + otpTextHeight + accountNameHeight + organizationHeight / 2f) - (c));
                        orgNameTextPath.LineTo(width - Padding, (issuerNameHeight + otpTextHeight + accountNameHeight + organizationHeight / 2f) - (c));
                        canvas.DrawTextOnPath(OrgNameCleared, orgNameTextPath, SKPoint.Empty, textPaint);

                    }
                }
            }
        }
    }
}
