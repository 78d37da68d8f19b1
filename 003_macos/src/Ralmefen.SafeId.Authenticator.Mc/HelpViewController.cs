/*
 * Lists help topics in a table. ViewDidLoad asks the view model to load, and when the view model
 * reports TutorialItems the handler builds a new data source and table delegate over that list.
 * The delegate passes the chosen item back to the view model's ItemSelected.
 */
using AppKit;
using Ralmefen.SafeId.Authenticator.Mc.DataSource;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;
using Foundation;
using System;
using System.ComponentModel;

namespace Ralmefen.SafeId.Authenticator.Mc
{
    [Register("HelpViewController")]
    public class HelpViewController : NSViewController
    {
        HelpSafeIdViewModel _viewModel;
        readonly PlatformService _platformService;

        [Outlet]
        NSTableView TableHelpItems { get; set; }

        public HelpViewController(IntPtr handle) : base(handle)
        {
            _platformService = (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();
            _viewModel = BaseAppNavigation.Resolve<HelpSafeIdViewModel>();
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Called after base.ViewDidLoad so the table outlet exists when the TutorialItems
            // notification reaches the handler.
            _viewModel.LoadData();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_viewModel.TutorialItems):
                    // Data source and delegate are rebuilt on every TutorialItems notification, so
                    // the table always reads from the list instance just reported.
                    var datasrc = new HelpListDataSource(_viewModel.TutorialItems);
                    TableHelpItems.DataSource = datasrc;
                    TableHelpItems.Delegate = new HelpListTableDelegate(_viewModel.TutorialItems, (item) =>
                    {
                        // Selection handling stays in the view model; the table delegate only
                        // forwards the chosen item.
                        _viewModel.ItemSelected(item);
                    });
                    break;
            }
        }

        void ReleaseDesignerOutlets()
        {
            if (TableHelpItems != null)
            {
                TableHelpItems.Dispose();
                TableHelpItems = null;
            }
        }
    }
}
