using Foundation;

namespace Ralmefen.SafeId.Authenticator.Mc
{
	partial class SettingsViewController
	{
		[Outlet]
		AppKit.NSButton BtnAbout { get; set; }

		[Outlet]
		AppKit.NSButton BtnAction { get; set; }

		[Outlet]
		AppKit.NSButton BtnAppLockClose { get; set; }

		[Outlet]
		AppKit.NSButton BtnAppLockSave { get; set; }

		[Outlet]
		AppKit.NSButton BtnAppLockSetup { get; set; }

		[Outlet]
		AppKit.NSButton BtnAppPolicy { get; set; }

		[Outlet]
		AppKit.NSButton BtnClockSettings { get; set; }

		[Outlet]
		AppKit.NSButton BtnCloseAction { get; set; }

		[Outlet]
		AppKit.NSButton BtnHelp { get; set; }

		[Outlet]
		AppKit.NSButton BtnMyAccounts { get; set; }

		[Outlet]
		AppKit.NSButton BtnMyDevices { get; set; }

		[Outlet]
		AppKit.NSButton BtnMyIdentities { get; set; }

		[Outlet]
		AppKit.NSButton BtnMyTokens { get; set; }

		[Outlet]
		AppKit.NSButton BtnPinSetup { get; set; }

		[Outlet]
		AppKit.NSButton BtnShowPinSetup { get; set; }

		[Outlet]
		AppKit.NSTextField LblActionDialogTitle { get; set; }

		[Outlet]
		AppKit.NSTextField LblAppLockTitle { get; set; }

		[Outlet]
		AppKit.NSTextField LblEnablePinAppLock { get; set; }

		[Outlet]
		AppKit.NSTextField LblNoPinSetup { get; set; }

		[Outlet]
		AppKit.NSSwitch SwitchPinLock { get; set; }

		[Outlet]
		AppKit.NSView ViewActionContainer { get; set; }

		[Outlet]
		AppKit.NSView ViewAppLockSettings { get; set; }

		[Outlet]
		AppKit.NSView ViewElementArea { get; set; }

		[Action("AboutClick:")]
		partial void AboutClick(NSObject sender);

		[Action("ActionDialogClose:")]
		partial void ActionDialogClose(NSObject sender);

		[Action("ActionDialogSubmit:")]
		partial void ActionDialogSubmit(NSObject sender);

		[Action("AppLockDialogCloseClick:")]
		partial void AppLockDialogCloseClick(NSObject sender);

		[Action("AppLockSettingsClick:")]
		partial void AppLockSettingsClick(NSObject sender);

		[Action("AppLockSettingsSaveClick:")]
		partial void AppLockSettingsSaveClick(NSObject sender);

		[Action("AppPinSetupClick:")]
		partial void AppPinSetupClick(NSObject sender);

		[Action("AppPolicyClick:")]
		partial void AppPolicyClick(NSObject sender);

		[Action("ClockSettingsClick:")]
		partial void ClockSettingsClick(NSObject sender);

		[Action("HelpClick:")]
		partial void HelpClick(NSObject sender);

		[Action("IdentitiesClick:")]
		partial void IdentitiesClick(NSObject sender);

		[Action("MyAccountsClick:")]
		partial void MyAccountsClick(NSObject sender);

		[Action("MyDevicesClick:")]
		partial void MyDevicesClick(NSObject sender);

		[Action("MyTokensClick:")]
		partial void MyTokensClick(NSObject sender);

		[Action("ShowPinSetupClick:")]
		partial void ShowPinSetupClick(NSObject sender);

		void ReleaseDesignerOutlets()
		{
			if (BtnAbout != null)
			{
				BtnAbout.Dispose();
				BtnAbout = null;
			}

			if (BtnAction != null)
			{
				BtnAction.Dispose();
				BtnAction = null;
			}

			if (BtnAppLockClose != null)
			{
				BtnAppLockClose.Dispose();
				BtnAppLockClose = null;
			}

			if (BtnAppLockSave != null)
			{
				BtnAppLockSave.Dispose();
				BtnAppLockSave = null;
			}

			if (BtnAppLockSetup != null)
			{
				BtnAppLockSetup.Dispose();
				BtnAppLockSetup = null;
			}

			if (BtnAppPolicy != null)
			{
				BtnAppPolicy.Dispose();
				BtnAppPolicy = null;
			}

			if (BtnClockSettings != null)
			{
				BtnClockSettings.Dispose();
				BtnClockSettings = null;
			}

			if (BtnCloseAction != null)
			{
				BtnCloseAction.Dispose();
				BtnCloseAction = null;
			}

			if (BtnHelp != null)
			{
				BtnHelp.Dispose();
				BtnHelp = null;
			}

			if (BtnMyAccounts != null)
			{
				BtnMyAccounts.Dispose();
				BtnMyAccounts = null;
			}

			if (BtnMyDevices != null)
			{
				BtnMyDevices.Dispose();
				BtnMyDevices = null;
			}

			if (BtnMyTokens != null)
			{
				BtnMyTokens.Dispose();
				BtnMyTokens = null;
			}

			if (BtnPinSetup != null)
			{
				BtnPinSetup.Dispose();
				BtnPinSetup = null;
			}

			if (BtnShowPinSetup != null)
			{
				BtnShowPinSetup.Dispose();
				BtnShowPinSetup = null;
			}

			if (BtnMyIdentities != null)
			{
				BtnMyIdentities.Dispose();
				BtnMyIdentities = null;
			}

			if (LblActionDialogTitle != null)
			{
				LblActionDialogTitle.Dispose();
				LblActionDialogTitle = null;
			}

			if (LblAppLockTitle != null)
			{
				LblAppLockTitle.Dispose();
				LblAppLockTitle = null;
			}

			if (LblEnablePinAppLock != null)
			{
				LblEnablePinAppLock.Dispose();
				LblEnablePinAppLock = null;
			}

			if (LblNoPinSetup != null)
			{
				LblNoPinSetup.Dispose();
				LblNoPinSetup = null;
			}

			if (SwitchPinLock != null)
			{
				SwitchPinLock.Dispose();
				SwitchPinLock = null;
			}

			if (ViewActionContainer != null)
			{
				ViewActionContainer.Dispose();
				ViewActionContainer = null;
			}

			if (ViewAppLockSettings != null)
			{
				ViewAppLockSettings.Dispose();
				ViewAppLockSettings = null;
			}

			if (ViewElementArea != null)
			{
				ViewElementArea.Dispose();
				ViewElementArea = null;
			}
		}
	}
}
