/*
 * Builds a read-only detail page for one token as a vertical stack of bold label and value pairs
 * inside a scrollable container, using the token model passed through navigation. ViewDidLoad
 * chains every row below the one before it, adds up a height estimate for each row and then sizes
 * the container and scrolls it. Some values are filled in later: the view model loads them in
 * LoadData, and the property-change handler writes the results into labels kept as fields for that
 * purpose. The order matters, because LoadData runs only after every such label exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name so the storyboard can
    /// create it with a native handle.
    /// </summary>
    [Register("ViewTokenViewController")]
    public class ViewTokenViewController : NSViewController
    {
        /// <summary>
        /// Used both as the marginTop argument of the first row and as the gap above each PIN rule
        /// icon.
        /// </summary>
        private const int SeperateMarginTop = 10;
        private const int NormalMarginLeft = 15;
        private ViewTokenViewModel _viewModel;
        /// <summary>
        /// These labels are kept after layout because the view model may change their values after
        /// LoadData, and the handler below rewrites them in place.
        /// </summary>
        private AppKit.NSTextField _lblNumberValidation;
        private AppKit.NSTextField _lblLowerValidation;
        private AppKit.NSTextField _lblUpperValidation;
        private AppKit.NSTextField _lblSpecialValidation;
        private AppKit.NSTextField _lblSequentialValidation;
        private AppKit.NSTextField _lblPairsValidation;
        private AppKit.NSTextField _lblLastBackupTime;
        private AppKit.NSTextField _lblTokenExpireTime;
        private AppKit.NSTextField _lblSecretStatus;

        private readonly PlatformService _platformService;

        public ViewTokenViewController(IntPtr handle) : base(handle)
        {
            _platformService = (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();
            // Autofac builds the view model and supplies the navigation object as the constructor
            // argument named tokenModel, so that name must match the view model's parameter name.
            _viewModel = BaseAppNavigation.Resolve<ViewTokenViewModel>(new Autofac.NamedParameter("tokenModel", _platformService.LastNavigationObject));
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        [Outlet]
        private NSView MainContainer { get; set; }
        [Outlet]
        private NSScrollView ScrollView { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // yPos adds up the fixed heights each row helper returns: 60 for a label with a value,
            // 36 for a header with no value, 24 for a PIN rule row.
            int yPos = 0;
            // Only the first row uses isMainView true, which pins it to the top of MainContainer
            // instead of below an earlier field.
            var (lastField, height) = AddTextField(MainContainer, NormalMarginLeft, TextProvider.GetValue("issuer"), _viewModel.TokenModel.Issuer, SeperateMarginTop, isMainView: true);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("organisation"), _viewModel.TokenModel.OrganisationName, isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("organisationid"), _viewModel.TokenModel.OrganisationId, isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("account_name"), _viewModel.TokenModel.AccountName, isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("serial"), _viewModel.TokenModel.TkSn, isMainView: false);
            yPos += height;
            (_lblLastBackupTime, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("last_backup_time"), _viewModel.LastBackupTime, isMainView: false);
            yPos += height;
            (_lblTokenExpireTime, height) = AddTextField(_lblLastBackupTime, NormalMarginLeft, TextProvider.GetValue("expiry_time"), _viewModel.TokenExpireTime, isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(_lblTokenExpireTime, NormalMarginLeft, TextProvider.GetValue("otptype"), _viewModel.TokenModel.Type.ToString(), isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("otpalgorithm"), _viewModel.TokenModel.Algorithm.ToString(), isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("otpdigits"), _viewModel.TokenModel.Digits.ToString(), isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("otpinterval"), _viewModel.TokenModel.Period.ToString(), isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("otpcounter"), _viewModel.TokenModel.Counter.ToString(), isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("taptoreveal"), _viewModel.TokenModel.OtpTap.ToString(), isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("token_authentication"), _viewModel.TokenAuthentication, isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("pin_length"), _viewModel.TokenModel.PinLen.ToString(), isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("pin_complexity"), _viewModel.TokenModel.TkSn, addValue: false);
            yPos += height;

            (_lblNumberValidation, height) = AddPinComplexTextField(lastField, _viewModel.PinNumbersValidationRule);
            yPos += height;
            (_lblLowerValidation, height) = AddPinComplexTextField(_lblNumberValidation, _viewModel.PinLowerValidationRule);
            yPos += height;
            (_lblUpperValidation, height) = AddPinComplexTextField(_lblLowerValidation, _viewModel.PinUpperValidationRule);
            yPos += height;
            (_lblSpecialValidation, height) = AddPinComplexTextField(_lblUpperValidation, _viewModel.PinSpecialValidationRule);
            yPos += height;
            (_lblSequentialValidation, height) = AddPinComplexTextField(_lblSpecialValidation, _viewModel.PinSeqValidationRule);
            yPos += height;
            (_lblPairsValidation, height) = AddPinComplexTextField(_lblSequentialValidation, _viewModel.PinPairsValidationRule);
            yPos += height;

            (lastField, height) = AddTextField(_lblPairsValidation, NormalMarginLeft, TextProvider.GetValue("pin_lifetime"), _viewModel.PinLife, isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("pin_retrylimit"), _viewModel.PinRetry, isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("pin_lockout_time"), _viewModel.PinLock, isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("app_idle_time_to_lock"), _viewModel.AppIdleTimetoLock, isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("allow_backup"), _viewModel.AllowBackup, isMainView: false);
            yPos += height;
            (lastField, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("allow_multipledevices"), _viewModel.AllowMultipleDevices, isMainView: false);
            yPos += height;
            (_lblSecretStatus, height) = AddTextField(lastField, NormalMarginLeft, TextProvider.GetValue("status"), _viewModel.SecretStatus, isMainView: false);
            yPos += height;

            // With 22 label and value rows (22 × 60), one header (36) and six rule rows (6 × 24),
            // yPos is 1500, so a clip view 400 high gives a container height of 1100.
            MainContainer.SetFrameSize(new CGSize(MainContainer.Bounds.Width, yPos - ScrollView.ContentView.Bounds.Height));
            // Scrolls the clip view to the point whose y is the summed height.
            ScrollView.ContentView.ScrollPoint(new CGPoint(0, yPos));

            // Loading runs last so every label the property handler writes to has already been
            // created.
            _viewModel.LoadData();
        }

        /// <summary>
        /// The first field returned is the view that the next row should anchor to, and the int is
        /// that row's height contribution to yPos.
        /// </summary>
        private (NSTextField, int) AddTextField(NSView topView, int marginLeft, string label, string value, int marginTop = 5, bool isMainView = false, bool addValue = true)
        {
            // The bold caption sits 20 from topView, using a Top constraint against the container
            // for the first row and a TopBottom constraint against the previous field for every
            // other row.
            var txtLabel = ControlHelper.GetALabel(label, ControlHelper.LabelMedium, isBold: true);
            MainContainer.AddSubview(txtLabel);
            MainContainer.AddConstraints(ControlHelper.GetConstraints(txtLabel, new List<ControlHelper.ConstraintOption>
            {
                new ControlHelper.ConstraintOption { Constraint = isMainView ? ControlHelper.Constraint.Top : ControlHelper.Constraint.TopBottom, SecondView = topView, Value = 20 },
                new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultLabelHeight },
                new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.Left, SecondView = MainContainer, Value = ControlHelper.DefaultMarginH },
                new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.Right, SecondView = MainContainer, Value = ControlHelper.DefaultMarginH }
            }));

            if (addValue)
            {
                // A null or empty value is shown as "-" so the row never appears blank.
                var txtValue = ControlHelper.GetALabel(string.IsNullOrEmpty(value) ? "-" : value, ControlHelper.LabelMedium);
                MainContainer.AddSubview(txtValue);
                MainContainer.AddConstraints(ControlHelper.GetConstraints(txtValue, new List<ControlHelper.ConstraintOption>
                {
                    new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.TopBottom, SecondView = txtLabel, Value = 8 },
                    new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultLabelHeight },
                    new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.Left, SecondView = MainContainer, Value = 40 },
                    new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.Right, SecondView = MainContainer, Value = ControlHelper.DefaultMarginH }
                }));

                // Returning the value label makes the next row chain below the value and not below
                // this caption.
                return (txtValue, 60);
            }
            else
            {
                // With no value label, the caption itself is the anchor for the next row.
                return (txtLabel, 36);
            }
        }

        /// <summary>
        /// Adds one PIN complexity rule as a small unavailable-status icon followed by the rule
        /// text, and returns the text label and 24 as its height estimate.
        /// </summary>
        private (NSTextField, int) AddPinComplexTextField(NSView topView, string value)
        {
            // The icon is a fixed 12 by 12 image using the system StatusUnavailable image.
            var imgSlash = ControlHelper.GetAnImage(12, 12); imgSlash.Image = NSImage.ImageNamed(NSImageName.StatusUnavailable);
            MainContainer.AddSubview(imgSlash);
            MainContainer.AddConstraints(ControlHelper.GetConstraints(imgSlash, new List<ControlHelper.ConstraintOption>
            {
                new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.TopBottom, SecondView = topView, Value = SeperateMarginTop },
                new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.Height, Value = 12 },
                new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.Left, SecondView = MainContainer, Value = 40 },
                new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.Width, Value = 12 }
            }));

            // The rule text is used as given; it is not replaced with "-" when empty.
            var txtValue = ControlHelper.GetALabel(value, ControlHelper.LabelMedium);
            MainContainer.AddSubview(txtValue);
            MainContainer.AddConstraints(ControlHelper.GetConstraints(txtValue, new List<ControlHelper.ConstraintOption>
            {
                new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.TopBottom, SecondView = topView, Value = 8 },
                new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.Height, Value = ControlHelper.DefaultLabelHeight },
                new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.Left, SecondView = imgSlash, Value = 20 },
                new ControlHelper.ConstraintOption() { Constraint = ControlHelper.Constraint.Right, SecondView = MainContainer, Value = ControlHelper.DefaultMarginH }
            }));

            return (txtValue, 24);
        }

        /// <summary>
        /// Each case copies one view-model value into the label created for it in ViewDidLoad;
        /// other property names are ignored.
        /// </summary>
        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_viewModel.PinNumbersValidationRule):
                    // PIN rule labels fall back to an empty string, so a rule with no text leaves
                    // only its icon visible.
                    _lblNumberValidation.StringValue = _viewModel.PinNumbersValidationRule ?? string.Empty;
                    break;
                case nameof(_viewModel.PinLowerValidationRule):
                    _lblLowerValidation.StringValue = _viewModel.PinLowerValidationRule ?? string.Empty;
                    break;
                case nameof(_viewModel.PinUpperValidationRule):
                    _lblUpperValidation.StringValue = _viewModel.PinUpperValidationRule ?? string.Empty;
                    break;
                case nameof(_viewModel.PinSpecialValidationRule):
                    _lblSpecialValidation.StringValue = _viewModel.PinSpecialValidationRule ?? string.Empty;
                    break;
                case nameof(_viewModel.PinSeqValidationRule):
                    _lblSequentialValidation.StringValue = _viewModel.PinSeqValidationRule ?? string.Empty;
                    break;
                case nameof(_viewModel.PinPairsValidationRule):
                    _lblPairsValidation.StringValue = _viewModel.PinPairsValidationRule ?? string.Empty;
                    break;
                case nameof(_viewModel.LastBackupTime):
                    // Date and status labels use "-" for null or empty, matching what AddTextField
                    // shows for an empty initial value.
                    _lblLastBackupTime.StringValue = string.IsNullOrEmpty(_viewModel.LastBackupTime) ? "-" : _viewModel.LastBackupTime;
                    break;
                case nameof(_viewModel.TokenExpireTime):
                    _lblTokenExpireTime.StringValue = string.IsNullOrEmpty(_viewModel.TokenExpireTime) ? "-" : _viewModel.TokenExpireTime;
                    break;
                case nameof(_viewModel.SecretStatus):
                    _lblSecretStatus.StringValue = string.IsNullOrEmpty(_viewModel.SecretStatus) ? "-" : _viewModel.SecretStatus;
                    break;
            }
        }

        /// <summary>
        /// Only the two storyboard outlets are disposed here; each is set to null after disposal,
        /// and the null checks skip any that are not set.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (MainContainer != null)
            {
                MainContainer.Dispose();
                MainContainer = null;
            }

            if (ScrollView != null)
            {
                ScrollView.Dispose();
                ScrollView = null;
            }
        }
    }
}
