/*
 * Presents one UserIdentity as a list row. Verification state, primary-related flags and an icon
 * key are worked out from the wrapped identity on every read, and the select command passes its
 * parameter to the callback given at construction.
 */
using System;
using System.Windows.Input;
using Ralmefen.SafeId.Base.Utils;
using Ralmefen.SafeId.Base.ViewModels;
using Ralmefen.SafeID.Common.Models;

namespace Ralmefen.SafeId.Base.ItemViewModels
{
    public class IdentityItemViewModel : SimpleBaseViewModel
    {
        private UserIdentity _identity;
        private Action<IdentityItemViewModel, object> _selectItemCallBack;
        /// <summary>
        /// The context menu shows when there is something to do: verify an identity that is not
        /// validated, or act on one that is not primary.
        /// </summary>
        public bool ContextVisible { get { return NeedVerify || IsNotPrimary; } }

        public string Identity { get { return _identity.Identity; } }
        public bool NeedVerify { get { return !_identity.Validated; } }
        public bool IsNotPrimary { get { return !_identity.IsPrimary; } }
        /// <summary>
        /// A primary identity cannot be promoted, and neither can one that is not yet validated.
        /// </summary>
        public bool CanMakePrimary { get { return IsNotPrimary && _identity.Validated; } }
        public string Type { get { return _identity.IdType.ToString(); }  }
        public string Icon { get { return !_identity.Validated ? "ic_warning_red" : "ic_verified_green"; } }
        public ICommand SelectItemCommand { get; set; }

        public IdentityItemViewModel(UserIdentity identity, Action<IdentityItemViewModel, object> selectItemCallback)
        {
            _identity = identity;
            _selectItemCallBack = selectItemCallback;
            SelectItemCommand = new ActionParamCommand(param => { _selectItemCallBack.Invoke(this, param); });            
        }
    }
}
