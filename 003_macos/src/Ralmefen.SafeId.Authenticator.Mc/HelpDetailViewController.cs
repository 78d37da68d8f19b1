/*
 * Shows a single help entry. The constructor hands the platform service's LastNavigationObject to
 * the view model as its tutorialItem, and ViewDidLoad copies that item's title, description and
 * image into the view. Nothing in the view is changed after load.
 */
using AppKit;
using Autofac;
using Ralmefen.SafeId.Authenticator.Mc.Helpers;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Foundation;
using System;
using System.ComponentModel;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    [Register("HelpDetailViewController")]
    public class HelpDetailViewController : NSViewController
    {
        HelpDetailViewModel _viewModel;
        readonly PlatformService _platformService;

        [Outlet]
        NSTextField LblDescription { get; set; }

        [Outlet]
        NSTextField LblTitle { get; set; }

        [Outlet]
        NSImageView MainImage { get; set; }

        public HelpDetailViewController(IntPtr handle) : base(handle)
        {
            _platformService = (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();
            // Autofac's NamedParameter supplies the constructor parameter named tutorialItem, so
            // LastNavigationObject must already hold the chosen item when this controller is
            // created.
            _viewModel = BaseAppNavigation.Resolve<HelpDetailViewModel>(
                new NamedParameter("tutorialItem", _platformService.LastNavigationObject));
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            LblTitle.StringValue = _viewModel.TutorialItem.Title;
            LblDescription.StringValue = _viewModel.TutorialItem.Description;
            
            // The image is taken from the return value; an empty string is passed as the second
            // argument, and the callback does nothing.
            MainImage.Image = ImageHelper.GetImageForName(_viewModel.TutorialItem.Image, string.Empty, (img) =>
            {
            });
        }
        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Disposes each outlet's native wrapper and clears the reference; the null checks make a
        /// repeated call harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (LblTitle != null)
            {
                LblTitle.Dispose();
                LblTitle = null;
            }
            if (MainImage != null)
            {
                MainImage.Dispose();
                MainImage = null;
            }
            if (LblDescription != null)
            {
                LblDescription.Dispose();
                LblDescription = null;
            }
        }
    }
}
