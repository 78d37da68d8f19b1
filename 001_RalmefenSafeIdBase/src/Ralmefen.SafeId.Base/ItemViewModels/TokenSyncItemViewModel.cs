/*
 * Represents one token in the sync list. It combines the wrapped TokenModel with cloud and local
 * status flags, which the caller fills in after construction. The visibility properties and the
 * icon key are recomputed from those flags on each read, and the select command passes this item
 * and its parameter to the callback.
 */
using System;
using System.Windows.Input;
using Ralmefen.SafeId.Base.Models;
using Ralmefen.SafeId.Base.Utils;
using Ralmefen.SafeId.Base.ViewModels;
using Ralmefen.SafeID.Common.Models;

namespace Ralmefen.SafeId.Base.ItemViewModels
{
    public class TokenSyncItemViewModel : SimpleBaseViewModel
    {
        public Guid Id { get; set; }
        public TokenModel TokenModel { get; set; }
        public TokenGetMode GetMode { get; set; }
        public bool Synced { get; set; }
        public bool InCloud { get; set; }
        public bool DeletedInLocal { get; set; }
        public bool InLocal { get; set; }
        public bool BackupAllowed { get; set; }
        public bool Downloadable { get; set; }
        public bool MultiDeviceAllowed { get; set; }
        public bool IsBusinessAccount { get; set; }
        public bool DownloadVisible { get { return Downloadable && !InLocal; } }
        public bool UploadVisible { get { return BackupAllowed && !InCloud; } }
        public string Icon { get { return GetIcon(); } }
        public ICommand SelectItemCommand { get; set; }
        public TokenSyncItemViewModel(TokenModel tokenModel, Action<TokenSyncItemViewModel, object> selectCallback)
        {
            TokenModel = tokenModel;
            // Dereferences tokenModel, so a null model throws here.
            Id = tokenModel.Id;
            SelectItemCommand = new ActionParamCommand(param => { selectCallback.Invoke(this, param); });
        }

        /// <summary>
        /// A local deletion of a cloud token takes priority over local presence and gives the red
        /// icon. When the token is not in the cloud, only BackupAllowed matters. For example,
        /// InCloud true, InLocal false, DeletedInLocal false and Downloadable true give
        /// "ic_cloud_pending_ins_black".
        /// </summary>
        private string GetIcon()
        {
            if (InCloud)
            {
                if (InLocal)
                {
                    if (DeletedInLocal)
                        return "ic_cloud_manualdown_red";
                    return "ic_cloud_done_black";
                }
                else
                {
                    if (DeletedInLocal)
                    {
                        return "ic_cloud_manualdown_red";
                    }
                    else
                        return Downloadable ? "ic_cloud_pending_ins_black" : "ic_cloud_black";
                }
            }
            else
            {
                if(BackupAllowed)
                    return "ic_cloud_pending_upload_black";
                return "ic_cloud_off_black";
            }
        }
    }
}
