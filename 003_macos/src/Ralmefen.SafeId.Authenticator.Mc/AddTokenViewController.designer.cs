using Foundation;
using System.CodeDom.Compiler;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    [Register("AddTokenViewController")]
    partial class AddTokenViewController
    {
        [Outlet]
        AppKit.NSButton BtnAdd { get; set; }

        [Outlet]
        AppKit.NSButton BtnClose { get; set; }

        [Outlet]
        AppKit.NSButton BtnDecryptQR { get; set; }

        [Outlet]
        AppKit.NSButton BtnDecryptQRCancel { get; set; }

        [Outlet]
        AppKit.NSButton BtnManuallyEnter { get; set; }

        [Outlet]
        AppKit.NSButton BtnScanQR { get; set; }

        [Outlet]
        AppKit.NSTextField LblAccountName { get; set; }

        [Outlet]
        AppKit.NSTextField LblErrorMessage { get; set; }

        [Outlet]
        AppKit.NSTextField LblFullUrl { get; set; }

        [Outlet]
        AppKit.NSTextField LblOr { get; set; }

        [Outlet]
        AppKit.NSTextField LblQRDecryptError { get; set; }

        [Outlet]
        AppKit.NSTextField LblQRDecryptTitle { get; set; }

        [Outlet]
        AppKit.NSTextField LblSecretKey { get; set; }

        [Outlet]
        AppKit.NSTextField LblSerialNumber { get; set; }

        [Outlet]
        AppKit.NSTextField LblUrlOr { get; set; }

        [Outlet]
        AppKit.NSView QRDecryptContainer { get; set; }

        [Outlet]
        AppKit.NSTextField TxtAccountName { get; set; }

        [Outlet]
        AppKit.NSTextField TxtManuallUrl { get; set; }

        [Outlet]
        AppKit.NSSecureTextField TxtQRDecrypt { get; set; }

        [Outlet]
        AppKit.NSTextField TxtSecretKey { get; set; }

        [Outlet]
        AppKit.NSTextField TxtSerialNumber { get; set; }

        [Outlet]
        AppKit.NSView ViewManuallyAdd { get; set; }

        [Action("BtnAddClick:")]
        partial void BtnAddClick(NSObject sender);

        [Action("BtnCloseClick:")]
        partial void BtnCloseClick(NSObject sender);

        [Action("DecryptQRCancelClick:")]
        partial void DecryptQRCancelClick(NSObject sender);

        [Action("DecryptQRClick:")]
        partial void DecryptQRClick(NSObject sender);

        [Action("ScanQRCodeClick:")]
        partial void ScanQRCodeClick(NSObject sender);

        [Action("ShowManullyViewClick:")]
        partial void ShowManullyViewClick(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (BtnAdd != null)
            {
                BtnAdd.Dispose();
                BtnAdd = null;
            }

            if (BtnClose != null)
            {
                BtnClose.Dispose();
                BtnClose = null;
            }

            if (BtnDecryptQR != null)
            {
                BtnDecryptQR.Dispose();
                BtnDecryptQR = null;
            }

            if (BtnDecryptQRCancel != null)
            {
                BtnDecryptQRCancel.Dispose();
                BtnDecryptQRCancel = null;
            }

            if (BtnManuallyEnter != null)
            {
                BtnManuallyEnter.Dispose();
                BtnManuallyEnter = null;
            }

            if (BtnScanQR != null)
            {
                BtnScanQR.Dispose();
                BtnScanQR = null;
            }

            if (LblAccountName != null)
            {
                LblAccountName.Dispose();
                LblAccountName = null;
            }

            if (LblErrorMessage != null)
            {
                LblErrorMessage.Dispose();
                LblErrorMessage = null;
            }

            if (LblFullUrl != null)
            {
                LblFullUrl.Dispose();
                LblFullUrl = null;
            }

            if (LblOr != null)
            {
                LblOr.Dispose();
                LblOr = null;
            }

            if (LblQRDecryptError != null)
            {
                LblQRDecryptError.Dispose();
                LblQRDecryptError = null;
            }

            if (LblQRDecryptTitle != null)
            {
                LblQRDecryptTitle.Dispose();
                LblQRDecryptTitle = null;
            }

            if (LblSecretKey != null)
            {
                LblSecretKey.Dispose();
                LblSecretKey = null;
            }

            if (LblSerialNumber != null)
            {
                LblSerialNumber.Dispose();
                LblSerialNumber = null;
            }

            if (LblUrlOr != null)
            {
                LblUrlOr.Dispose();
                LblUrlOr = null;
            }

            if (QRDecryptContainer != null)
            {
                QRDecryptContainer.Dispose();
                QRDecryptContainer = null;
            }

            if (TxtAccountName != null)
            {
                TxtAccountName.Dispose();
                TxtAccountName = null;
            }

            if (TxtManuallUrl != null)
            {
                TxtManuallUrl.Dispose();
                TxtManuallUrl = null;
            }

            if (TxtQRDecrypt != null)
            {
                TxtQRDecrypt.Dispose();
                TxtQRDecrypt = null;
            }

            if (TxtSecretKey != null)
            {
                TxtSecretKey.Dispose();
                TxtSecretKey = null;
            }

            if (TxtSerialNumber != null)
            {
                TxtSerialNumber.Dispose();
                TxtSerialNumber = null;
            }

            if (ViewManuallyAdd != null)
            {
                ViewManuallyAdd.Dispose();
                ViewManuallyAdd = null;
            }
        }
    }
}
