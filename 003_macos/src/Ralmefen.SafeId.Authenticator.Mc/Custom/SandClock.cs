/*
 * Draws an hourglass countdown with SkiaSharp: a thin falling stream, a shrinking upper sand
 * triangle, a growing lower pile once the stream has landed, and an outline painted last on top.
 * Setup turns the paint area into cached geometry that Paint reads on every frame, so Setup must
 * run first and again whenever the size or total changes. Clear only resets the flag that IsSetup
 * reports. Paint takes the seconds left and scales both sand shapes by a square-root curve of that
 * value.
 */
using System;
using SkiaSharp;
using SkiaSharp.Views.Mac;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;

namespace Ralmefen.SafeId.Authenticator.Mc.Custom
{
    public class SandClock
    {
        float _offsetX;
        float _offsetY;
        float _totalWidth = 0;
        float _totalHeight = 0;
        float _totalSeconds = 0;
        /// <summary>
        /// Square root of the total seconds, used as the divisor that makes EaseOutPercentage
        /// return 1 at the full time.
        /// </summary>
        double _maxPowerdSeconds = 0;
        /// <summary>
        /// Height of each half's cone, 47.5% of the inner height. _h2 is half the neck height, so
        /// the neck spans from _h1 to _h1 + 2 * _h2.
        /// </summary>
        float _h1 = 0;
        float _h2 = 0;
        float _dropLineTotalLength = 0;
        float _centerX = 0;
        float _outerStrokeWidth = 8;
        bool _setup = false;
        /// <summary>
        /// Seconds the stream takes to grow from the neck down to the bottom, after which the lower
        /// pile appears.
        /// </summary>
        const float DropAnimationLength = 1; //1second
        const string FillColor = "#d32f2f";
        const string OuterColor = "#FF8F00";
        public SandClock(float outerStrokeWidth)
        {
            _outerStrokeWidth = outerStrokeWidth;
        }

        public float GapWithOutline { get; set; }

        public float StrokeWidth { get; set; }

        /// <summary>
        /// Setup subtracts this from both sides of the area, so change it before calling Setup.
        /// </summary>
        public float OuterStrokeWidth { get { return _outerStrokeWidth; } set { _outerStrokeWidth = value; } }

        public bool IsSetup { get { return _setup; } }

        public void Clear()
        {
            _setup = false;
        }

        /// <summary>
        /// Call before paint method
        /// </summary>
        /// <param name="offsetX">Width offset - left and right</param>
        /// <param name="offsetY">Height offset - top</param>
        /// <param name="totalWidth">Total width for the paint area</param>
        /// <param name="totalHeight">Total height for the paint area</param>
        /// <param name="totalSeconds">Total seconds for the progress</param>
        public void Setup(float offsetX, float offsetY, float totalWidth, float totalHeight, float totalSeconds)
        {
            _offsetX = offsetX;
            _offsetY = offsetY;
            _totalSeconds = totalSeconds;
            // The inner size excludes the outline on both sides. For example, a 108 by 108 area
            // with outline 4 gives 100, so _h1 is 47.5, _h2 is 2.5 and the stream length is 50.
            _totalWidth = totalWidth - _outerStrokeWidth * 2;
            _totalHeight = totalHeight - _outerStrokeWidth * 2;
            _h1 = _totalHeight * 0.475f;
            _h2 = _totalHeight * 0.025f;
            _dropLineTotalLength = _h1 + _h2;
            _centerX = _offsetX + OuterStrokeWidth + _totalWidth / 2.0f;
            _setup = true;
            _maxPowerdSeconds = Math.Sqrt(_totalSeconds);
        }

        public void Paint(SKCanvas canvas, float secondsLeft)
        {
            // progress is the remaining fraction on a square-root curve. With 30 total seconds, 30
            // left gives 1, 7.5 left gives 0.5 and 0 left gives 0, so the sand shrinks slowly at
            // first and fast at the end.
            var progress = EaseOutPercentage(secondsLeft);

            var centerTop = new SKPoint(_centerX, _offsetY + _h1 + OuterStrokeWidth / 2);
            SKPoint centerBottom;
            var secondsSpent = _totalSeconds - secondsLeft;
            var last = false;
            // During the first second the stream's bottom moves down in step with the seconds
            // spent: 0.5 s spent on a 50-unit stream puts it 25 below its start. After that it
            // reaches the bottom and last turns on the lower pile.
            if (secondsSpent < DropAnimationLength)
            {
                centerBottom = new SKPoint(_centerX, _offsetY + _h1 + OuterStrokeWidth / 2 - GapWithOutline + _dropLineTotalLength * secondsSpent / DropAnimationLength);
            }
            else
            {
                last = true;
                centerBottom = new SKPoint(_centerX, _offsetY + _totalHeight + OuterStrokeWidth / 2 - GapWithOutline);
            }

            using (var fillPaint = new SKPaint
            {
                Style = SKPaintStyle.StrokeAndFill,
                Color = NSColorHelper.FromHex(FillColor).ToSKColor(),
                StrokeWidth = StrokeWidth,
                IsAntialias = true,
            })
            {
                // Starting 3 units above the neck lets the stream overlap the tip of the upper
                // triangle.
                canvas.DrawLine(new SKPoint(centerTop.X, centerTop.Y - 3), centerBottom, fillPaint);
            }

            var animationLength = (_h1 * progress);
            using (var path = new SKPath())
            {
                path.MoveTo(centerTop);
                path.LineTo(new SKPoint((_centerX + _totalWidth / 2) - OuterStrokeWidth / 4, _offsetY + GapWithOutline));
                path.LineTo(new SKPoint((_centerX - _totalWidth / 2) + OuterStrokeWidth / 4, _offsetY + GapWithOutline));
                path.Close();
                // Moving the tip to the origin, scaling, then moving it back shrinks the triangle
                // about its tip at the neck. With progress 0.5, a base edge 40 units above the tip
                // ends up 20 above it.
                var matrix1 = SKMatrix.CreateTranslation(-centerTop.X, -centerTop.Y);
                var scaleMatrix = SKMatrix.CreateScale(progress, progress);
                // translate back
                var matrix2 = SKMatrix.CreateTranslation(centerTop.X, centerTop.Y);
                // combine into transform matrix
                var total = SKMatrix.CreateIdentity();
                total = total.PostConcat(matrix1);
                total = total.PostConcat(scaleMatrix);
                total = total.PostConcat(matrix2);
                path.Transform(total);
                using (SKPaint paint = new SKPaint
                {
                    IsAntialias = true,
                    IsStroke = false,
                    Color = NSColorHelper.FromHex(FillColor).ToSKColor(),
                    StrokeCap = SKStrokeCap.Round
                })
                {
                    canvas.DrawPath(path, paint);
                }
                ;
            }
            if (last)
            {

                using (var path = new SKPath())
                {
                    // The pile's tip sits _h1 * progress below the neck's midpoint. At progress 1
                    // it is a thin sliver near the base, and at 0 it fills the whole lower cone.
                    path.MoveTo(_centerX, _offsetY + _h1 + _h2 + animationLength);
                    path.LineTo(new SKPoint((_centerX + _totalWidth / 2) - OuterStrokeWidth / 2, _offsetY + OuterStrokeWidth / 2 + _totalHeight - GapWithOutline));
                    path.LineTo(new SKPoint((_centerX - _totalWidth / 2) + OuterStrokeWidth / 2, _offsetY + OuterStrokeWidth / 2 + _totalHeight - GapWithOutline));
                    path.Close();

                    using (SKPaint paint = new SKPaint
                    {
                        IsAntialias = true,
                        IsStroke = false,
                        Color = NSColorHelper.FromHex(FillColor).ToSKColor(),
                        StrokeCap = SKStrokeCap.Round
                    })
                    {
                        canvas.DrawPath(path, paint);
                    }
                    ;
                }
            }

            using (var path = new SKPath())
            {
                // Traces the right base corner, up through the two-point neck to the top, across,
                // and back down the left side. Because it is drawn last, its stroke covers the
                // edges of the sand.
                path.MoveTo(new SKPoint(_centerX + _totalWidth / 2 + OuterStrokeWidth, _offsetY + OuterStrokeWidth + _totalHeight));
                path.LineTo(new SKPoint(_centerX + OuterStrokeWidth, _offsetY + _h1 + _h2 * 2));
                path.LineTo(new SKPoint(_centerX + OuterStrokeWidth, _offsetY + _h1));
                path.LineTo(new SKPoint(_centerX + _totalWidth / 2 + OuterStrokeWidth, _offsetY));
                path.LineTo(new SKPoint(_centerX - _totalWidth / 2 - OuterStrokeWidth, _offsetY));
                path.LineTo(new SKPoint(_centerX - OuterStrokeWidth, _offsetY + _h1));
                path.LineTo(new SKPoint(_centerX - OuterStrokeWidth, _offsetY + _h1 + _h2 * 2));
                path.LineTo(new SKPoint(_centerX - _totalWidth / 2 - OuterStrokeWidth, _offsetY + OuterStrokeWidth + _totalHeight));
                path.Close();

                using (SKPaint paint = new SKPaint
                {
                    IsAntialias = true,
                    IsStroke = true,
                    StrokeWidth = OuterStrokeWidth,
                    Color = NSColorHelper.FromHex(OuterColor).ToSKColor(),
                    StrokeCap = SKStrokeCap.Round
                })
                {
                    canvas.DrawPath(path, paint);
                }
            }

        }

        /// <summary>
        /// Returns sqrt(time) / sqrt(totalSeconds), which depends on _maxPowerdSeconds having been
        /// set by Setup.
        /// </summary>
        private float EaseOutPercentage(float time)
        {
            return (float)(Math.Sqrt(time) / _maxPowerdSeconds);
        }
    }
}
