/*
 * Shows a short message in a rounded bar along the bottom of a host view, growing it open, holding
 * it, then shrinking and hiding it over about three seconds. AddToView attaches the bar and
 * creates the height constraint that drives the animation. ShowMessageView attaches the bar if
 * needed, sets the text and starts a repeating timer whose callback sets that constraint's
 * constant from the elapsed time. _isInView prevents attaching the bar twice, and _messageTimer
 * makes any call made while an earlier message is still animating return without effect.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreFoundation;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc.Views
{
    public class ToastMessage
    {
        /// <summary>
        /// The bar itself; its layer uses the inverse card background while the label uses the
        /// normal card color, so the text stands out against the bar.
        /// </summary>
        private NSView _view;
        private NSTextField _messageLabel;
        /// <summary>
        /// Created anew by each AddToView; ShowMessageView calls AddToView first so this is set
        /// before the timer uses it.
        /// </summary>
        private NSLayoutConstraint _messageViewHeightConstraint;
        /// <summary>
        /// Non-null only while a message is animating; the timer callback nulls it at the end,
        /// which lets the next message through.
        /// </summary>
        private NSTimer _messageTimer;
        private DateTime _startTime;
        private bool _isInView;
        public ToastMessage()
        {
            _view = new NSView();
            _view.WantsLayer = true;
            _view.Layer.BackgroundColor = (NSColorHelper.GetCardBackColorInverse()).CGColor;
            _view.Layer.CornerRadius = 8f;
            _view.TranslatesAutoresizingMaskIntoConstraints = false;
            _view.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Vertical);
            _view.SetContentHuggingPriorityForOrientation(250, NSLayoutConstraintOrientation.Horizontal);
            _view.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Vertical);
            _view.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);
            GenerateUI();
        }

        /// <summary>
        /// Does nothing if not attached, so repeated calls are harmless, and clears _isInView so a
        /// later AddToView attaches the bar again.
        /// </summary>
        public void RemoveFromView()
        {
            if (!_isInView) return;
            _view.RemoveFromSuperview();
            _isInView = false;
        }

        public void AddToView(NSView view)
        {
            if (_isInView) return;
            view.AddSubview(_view);
            // The constant starts at 0, so the bar is collapsed until a message opens it.
            _messageViewHeightConstraint = NSLayoutConstraint.Create(_view, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, 0);
            view.AddConstraint(_messageViewHeightConstraint);
            // Bottom, left and right options only, with no top, so the bar's height comes from
            // _messageViewHeightConstraint alone.
            view.AddConstraints(ControlHelper.GetConstraints(_view, new List<ControlHelper.ConstraintOption>()
            {
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Bottom,
                    SecondView=view,
                    Value=0
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView=view,
                    Value=10
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView=view,
                    Value=10
                }
            }));

            _isInView = true;
        }


        private void GenerateUI()
        {
            _messageLabel = ControlHelper.GetALabel(null, ControlHelper.LabelMedium, false, true, true, true);
            _messageLabel.TextColor = NSColorHelper.GetCardBackColor();
            _view.AddSubview(_messageLabel);
            // Centers the label in the bar, with 20 on the left and right.
            _view.AddConstraints(ControlHelper.GetConstraints(_messageLabel, new List<ControlHelper.ConstraintOption>()
            {
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.MiddleV,
                    SecondView=_view,
                    Value=0
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.MiddleH,
                    SecondView=_view,
                    Value=0
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Left,
                    SecondView=_view,
                    Value=20
                },
                 new ControlHelper.ConstraintOption()
                {
                    Constraint = ControlHelper.Constraint.Right,
                    SecondView=_view,
                    Value=20
                }
            }));
        }

        public void ShowMessageView(NSView view,string message, bool show)
        {
            if (!_isInView) AddToView(view);
            // With show false this only ensures the bar is attached; while a timer runs, the new
            // message is dropped rather than replacing the one on screen.
            if (!show || _messageTimer!=null) return;
            _messageLabel.StringValue = message ?? string.Empty;
            _startTime = DateTime.Now;
            _view.Hidden = false;
            // Reset to 0 so each message opens from collapsed, even if a previous one ended
            // partway.
            _messageViewHeightConstraint.Constant = 0;
            // Ticks about every 33 ms, roughly 30 times a second; each tick works from the
            // wall-clock time since _startTime rather than counting ticks.
            _messageTimer = NSTimer.CreateRepeatingScheduledTimer(new TimeSpan(0, 0, 0, 0, 33), t =>
            {
                var elapsedSeconds = (DateTime.Now - _startTime).TotalSeconds;
                // Past 3 s the timer stops and clears itself, and hiding the bar is queued on the
                // main queue.
                if (elapsedSeconds > 3)
                {
                    _messageTimer?.Invalidate();
                    _messageTimer = null;
                    DispatchQueue.MainQueue.DispatchAsync(() =>
                    {
                        _view.Hidden = true;
                    });
                    return;
                }

                // Opening phase: height is 130 per second of elapsed time, e.g. 0.15 s gives 19.5
                // and the last tick before 0.3 s gives about 39.
                if (elapsedSeconds<0.3)
                {
                    var vHeight = elapsedSeconds * 130;
                    DispatchQueue.MainQueue.DispatchAsync(() =>
                     {
                         _messageViewHeightConstraint.Constant = (nfloat)vHeight;
                     });
                    return;
                }

                // Closing phase mirrors the opening: at 2.85 s the height is (3 - 2.85) * 130 =
                // 19.5, falling to 0 at 3 s. Between 0.3 and 2.7 s no branch runs, so the bar
                // keeps its last opening height.
                if (elapsedSeconds > 2.7)
                {
                    var vHeight = (3 - elapsedSeconds) * 130;
                    DispatchQueue.MainQueue.DispatchAsync(() =>
                    {
                        _messageViewHeightConstraint.Constant = (nfloat)vHeight;
                    });
                }
            });
        }
    }
}
