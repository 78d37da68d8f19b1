/*
 * Adapts one TokenModel for the token list. Display values are derived from Token on each read.
 * Each of the four row actions and the magnifier reports this item to one selection callback with
 * a TokenSelectMode; the menu and copy commands set flags on the item instead. The other callbacks
 * are only stored for consumers to call. Commands and callbacks are assigned only when the model
 * is non-null, so an item built from null has no commands.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Utils;
using Ralmefen.SafeId.Base.ViewModels;

namespace Ralmefen.SafeId.Base.ItemViewModels
{
    public class TokenDisplayItem : SimpleBaseViewModel
    {
        public bool DesktopMenuVisible { get; set; }
        public bool IsDummy { get; set; }
        public bool IsCopyRequired { get; set; }
        public bool IsMagnifierRequired { get; set; }
        public long MagnifierRequestedTime { get; set; }
        public string CombinedIssuer
        {
            get
            {
                // With an organisation name, Issuer "Bank" and OrganisationName "Retail" give
                // "Bank - Retail". Without one the result is the bare Issuer, or null when Token
                // is null.
                if (!string.IsNullOrEmpty(Token?.OrganisationName))
                {
                    return Token.Issuer + " - " + Token.OrganisationName;
                }
                return Token?.Issuer;
            }
        }

        public TokenModel Token { get; set; }

        public Func<TokenModel, Task<long>> IncrementCounterCallback { get; set; }
        public Action<TokenModel, Action<TokenModel, bool>> TokenTapCallback { get; set; }
        public Action<string> OtpCopyCallback { get; set; }
        public Func<SvgItem, Svg> GetSvgCallback { get; set; }


        public ICommand OtpMagnifierRequired { get; set; }
        public ICommand ItemTappedCommand { get; set; }
        public ICommand EditItemCommand { get; set; }
        public ICommand ViewItemCommand { get; set; }
        public ICommand DeleteItemCommand { get; set; }
        public ICommand DesktopMenuCommand { get; set; }
        public ICommand CopyItemCommand { get; set; }

        /// <summary>
        /// Reads Token without a null check, so Token must be non-null. The result is true only
        /// when the token has no host secret and OtpTap is off.
        /// </summary>
        public bool ShouldDisplayOtp { get { return string.IsNullOrEmpty(Token.Hostsecret) && !Token.OtpTap;} }

        public TokenDisplayItem(TokenModel tokenModel,
            Action<TokenDisplayItem, TokenSelectMode> itemSelectCallback,
            Action<TokenModel, Action<TokenModel, bool>> itemTappedCallback,
            Func<SvgItem, Svg> getSvgCallback,
            Action<string> otpCopyCallback,
            Func<TokenModel, Task<long>> incrementCounterCallback
            )
        {
            Token = tokenModel;
            if (tokenModel != null)
            {
                OtpCopyCallback = otpCopyCallback;
                TokenTapCallback = itemTappedCallback;
                GetSvgCallback = getSvgCallback;
                IncrementCounterCallback = incrementCounterCallback;

                ItemTappedCommand = new ActionCommand(() => { itemSelectCallback(this, TokenSelectMode.Select); });
                EditItemCommand = new ActionCommand(() => { itemSelectCallback(this, TokenSelectMode.Edit); });
                ViewItemCommand = new ActionCommand(() => { itemSelectCallback(this, TokenSelectMode.View); });
                DeleteItemCommand = new ActionCommand(() => { itemSelectCallback(this, TokenSelectMode.Delete); });
                OtpMagnifierRequired = new ActionCommand(() =>
                {
                    // The flag is set before the Zoom callback runs, so the handler already sees
                    // it as true.
                    IsMagnifierRequired = true;
                    itemSelectCallback(this, TokenSelectMode.Zoom);
                });

                DesktopMenuCommand = new ActionCommand(() =>
                {
                    // Toggles the flag and raises change notification, so a bound menu opens or
                    // closes on each press.
                    DesktopMenuVisible = !DesktopMenuVisible;
                    OnPropertyChanged(nameof(DesktopMenuVisible));
                });

                CopyItemCommand = new ActionCommand(() =>
                {
                    // Only records the request: nothing is invoked here and no change is
                    // announced.
                    IsCopyRequired = true;
                });
            }
        }
    }
}
