/*
 * Shows the user's token list in a macOS view and passes user actions to a shared
 * TokenUploadListViewModel, redrawing controls when the view model raises PropertyChanged. The
 * constructor resolves the view model and the platform service and registers the callbacks. Sync
 * clicks, token menu commands and notification actions from the platform service therefore reach
 * the view model's commands. ViewDidLoad builds the edit and PIN popups and resets the label and
 * spinner before calling OnResume(false) for the first load. The edit popup reports "save" or
 * "close" through EditPopupCallback, which first copies its text fields into the view model.
 */
using AppKit;

using Ralmefen.SafeId.Authenticator.Mc.DataSource;
using Ralmefen.SafeId.Authenticator.Mc.Services;
using Ralmefen.SafeId.Authenticator.Mc.Views;
using Ralmefen.SafeId.Base.Interfaces;
using Ralmefen.SafeId.Base.Services;
using Ralmefen.SafeId.Base.ViewModels;

using Foundation;

using System;
using System.ComponentModel;
using System.Linq;

using static ObjCRuntime.Constants;

namespace Ralmefen.SafeId.Authenticator.Mc
{

	[Register("TokenUploadListViewController")]
	public class TokenUploadListViewController : NSViewController
	{




		#region Private Variables
		private TokenUploadListViewModel _viewModel;
        private PlatformService _platformService;
		private TokenEditPopup _tokenEditPopup;

		private PinVerifyPopup _pinVerifyPopup;
		#endregion


		#region Binded UI Components
		[Outlet]
		private AppKit.NSProgressIndicator BusyIndicator { get; set; }
		[Outlet]
		private AppKit.NSTextField LblSyncedTime { get; set; }
		[Outlet]
		private AppKit.NSTableView TableTokensList { get; set; }
		#endregion






		#region Constructors
		public TokenUploadListViewController (IntPtr handle) : base (handle)
		{

			// The hard cast requires the registered IPlatformService to be the Mac
			// PlatformService, since its callback properties are set below.
			_platformService =
                (PlatformService)BaseAppNavigation.Resolve<IPlatformService>();

			_viewModel =
				BaseAppNavigation.Resolve<TokenUploadListViewModel>();

			_viewModel.PropertyChanged += ViewModel_PropertyChanged;


			// Creates a PIN popup bound to this controller's View only when none exists yet, so
			// repeated requests reuse it.
			_viewModel.PinUnlockViewShowCallback = () => {

				if(_pinVerifyPopup==null)
				_pinVerifyPopup =
							new PinVerifyPopup (_viewModel.PinVerifyViewModel,
								View);
			};

			_viewModel.AddToolbarItemsCallback = UpdateToolbarItems;


			_platformService.SyncClickCallback = ()=> {
				_viewModel.LoadFromRemoteCommand.Execute(null);
			};

			_platformService.MyTokenMenuClickCallback = TokenMenuClick;

			// The command argument is not used; only the force flag is passed to OnResume.
			_platformService.NoticationActionCallback = (cmd, force) => {

				_viewModel.OnResume(force);
			};
		}
		#endregion






		#region Callbacks
		/// <summary>
		/// For "save", the three popup fields are copied into the view model before the command
		/// runs, so the command sees the edited values. Action strings other than "save" and
		/// "close" are ignored.
		/// </summary>
		private void EditPopupCallback(string action)
		{
			switch (action) {
				case "save":
					_viewModel.EditTokenAccountName =
						_tokenEditPopup.TxtAccountName.StringValue;

					_viewModel.EditTokenOrganisationName =
						_tokenEditPopup.TxtOrganizationName.StringValue;

					_viewModel.EditTokenIssuer =
						_tokenEditPopup.TxtIssuer.StringValue;

					_viewModel.EditAccountCommand.Execute ("save");
					break;
				case "close":
					_viewModel.EditAccountCommand.Execute ("close");
					break;
			}
		}
		/// <summary>
		/// A false argument does nothing, so the sync button keeps whatever visibility it already
		/// had.
		/// </summary>
		private void UpdateToolbarItems(bool cloudAvailable)
		{
			if (cloudAvailable) {
               
				_platformService.SetSyncButtonVisibleCallback.Invoke (true);
			}
		}
		#endregion


		private void ViewModel_PropertyChanged
			(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName) {
				// Each change to Tokens replaces the table's data source and delegate, both built
				// from TokensList. The delegate's selection callback is empty.
				case nameof (_viewModel.Tokens):
					var dsource = new TokenUploadDataSource (_viewModel.TokensList);
					TableTokensList.DataSource = dsource;

					TableTokensList.Delegate =
						new TokenUploadTableDelegate (_viewModel.TokensList, (item) => {
						});
					break;
				case nameof (_viewModel.EditVisible):
					// The fields are filled before the popup is added to the view, so it opens
					// with the current values. A null value shows as an empty string, and a
					// failure is logged under "EditPopupFailed".
					if (_viewModel.EditVisible) {
						try
						{
							_tokenEditPopup.TxtAccountName.StringValue = _viewModel.EditTokenAccountName ?? string.Empty;

							_tokenEditPopup.TxtOrganizationName.StringValue = _viewModel.EditTokenOrganisationName ?? string.Empty;

							_tokenEditPopup.TxtIssuer.StringValue = _viewModel.EditTokenIssuer ?? string.Empty;

							_tokenEditPopup.AddToView (View);
						}
						catch (Exception ex)
						{
							BaseAppNavigation.Resolve<ILoggerService> ().Error ("EditPopupFailed", ex);
						}
					} else {
						try
						{
							// Errors while removing the popup's view are ignored.
							_tokenEditPopup.SubView.RemoveFromSuperview ();
						}
						catch (Exception ex) { }
					}
					break;
				// The null-conditional checks skip the update when the popup or the field does not
				// exist yet, for example before ViewDidLoad.
				case nameof (_viewModel.EditTokenAccountName):
					if (_tokenEditPopup?.TxtAccountName != null)
						_tokenEditPopup.TxtAccountName.StringValue = _viewModel.EditTokenAccountName ?? string.Empty;
					break;
				case nameof (_viewModel.EditTokenOrganisationName):
					if (_tokenEditPopup?.TxtOrganizationName != null)
						_tokenEditPopup.TxtOrganizationName.StringValue = _viewModel.EditTokenOrganisationName ?? string.Empty;
					break;
				case nameof (_viewModel.EditTokenIssuer):
					if (_tokenEditPopup?.TxtIssuer != null)
						_tokenEditPopup.TxtIssuer.StringValue = _viewModel.EditTokenIssuer ?? string.Empty;
					break;
				case nameof (_viewModel.LastSyncTime):
					LblSyncedTime.StringValue = _viewModel.LastSyncTime ?? string.Empty;
					break;
				case nameof (_viewModel.IsBusy):

					if (_viewModel.IsBusy) {
						BusyIndicator.Hidden = false;

						BusyIndicator.StartAnimation (null);
					} else {
						BusyIndicator.Hidden = true;
						BusyIndicator.StopAnimation (null);
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Finds the token by Id and returns quietly if it is not in the list. Each known command
		/// is passed unchanged to that token's SelectItemCommand, and other commands are ignored.
		/// </summary>
		private void TokenMenuClick (string command, Guid id)
		{
			var item =
	  			_viewModel.TokensList.FirstOrDefault (i => i.Id == id);

			if (item == null)
				return;


			switch (command) {
				case "view":
					item.SelectItemCommand.Execute ("view");
					break;
				case "edit":
					item.SelectItemCommand.Execute ("edit");
					break;
				case "upload":
					item.SelectItemCommand.Execute ("upload");
					break;
				case "download":
					item.SelectItemCommand.Execute ("download");
					break;
				case "delete":
					item.SelectItemCommand.Execute ("delete");
					break;
			}

		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();



			_tokenEditPopup =
				new TokenEditPopup (null, null, null);

			_tokenEditPopup.EditPopupActionCallback = EditPopupCallback;

			_pinVerifyPopup =
						new PinVerifyPopup (_viewModel.PinVerifyViewModel,
							View);


			//UI Init
			LblSyncedTime.StringValue = string.Empty;
			BusyIndicator.Hidden = true;


			// Runs after the popups and outlets are ready, so property changes raised during
			// loading can update the UI.
			_viewModel.OnResume (false);
		}

		void ReleaseDesignerOutlets ()
		{
			// Disposes each connected outlet and sets it to null, so a second call does nothing.
			if (BusyIndicator != null) {
				BusyIndicator.Dispose ();
				BusyIndicator = null;
			}

			if (TableTokensList != null) {
				TableTokensList.Dispose ();
				TableTokensList = null;
			}

			if (LblSyncedTime != null) {
				LblSyncedTime.Dispose ();
				LblSyncedTime = null;
			}
		}
	}
}
