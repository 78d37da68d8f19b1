/*
 * Shows a localized screen where the user sets crash-log and analytics options with two switches,
 * then passes those choices to a view model that saves them. The platform service and view model
 * are resolved when the controller is created. Labels are filled when the view loads, and the view
 * model reloads its data on load and again each time the view appears.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Ralmefen.SafeId.Base.ViewModels;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using System.ComponentModel;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    public partial class AnalyticsOptionsViewController : NSViewController
    {
        AnalyticsOptionsViewModel _viewModel;
        PlatformService _platformService;

        public AnalyticsOptionsViewController(IntPtr handle) : base(handle)
        {
            // The cast requires the registered IPlatformService to be a PlatformService; any other
            // type throws InvalidCastException here.
            _platformService = (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();
            _viewModel = BaseAppNavigation.Resolve<AnalyticsOptionsViewModel>();
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Do any additional setup after loading the view.
            LblHelpMsg.StringValue = TextProvider.GetValue("enable_analytics_msg");
            LblAppName.StringValue = TextProvider.GetValue("app_name");
            LblEnableCrashLogs.StringValue = TextProvider.GetValue("enable_crashlogs");
            LblEnableAnalytics.StringValue = TextProvider.GetValue("enable_analytics");
            BtnSaveAnalytics.Title = TextProvider.GetValue("continue");

            _platformService.ControlMenuItem(false, new List<string>());
            _viewModel.LoadData(false);
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            _viewModel.LoadData(false);
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
        }

        #region Events
        partial void BtnContinueClick(Foundation.NSObject sender)
        {
            // A switch State of 1 means on, so each flag is true only when its switch is on. Both
            // flags are set before the save command runs, so it sees the current values.
            _viewModel.CrashEnabled = SwitchEnableCrash.State == 1;
            _viewModel.AnalyticsEnabled = SwitchEnableAnalytics.State == 1;
            _viewModel.SaveAnalyticsCommand.Execute(null);
        }

        #endregion

    }
}
