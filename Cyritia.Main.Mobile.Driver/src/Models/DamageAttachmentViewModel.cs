/*
 * Wraps one damage attachment as a bindable item inside a Change whose Value is an observable
 * collection of these wrappers. Its delete command removes the wrapper from that collection. Once
 * no remaining item holds image bytes, it clears the Change's changed flag.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.SyncData;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Cyritia.Main.Mobile.Driver.Models
{
    public class DamageAttachmentViewModel : BaseViewModel
    {
        Change _parent;
        public Command DeleteCommand { get; }

        public DamageAttachmentViewModel(Change parent, DamageAttachment damageAttachment)
        {
            _parent = parent;

            DamageAttachment = damageAttachment;

            DeleteCommand = new Command(OnDeleteCommand);
        }

        DamageAttachment _damageAttachment;
        public DamageAttachment DamageAttachment
        {
            get => _damageAttachment;
            set => SetProperty(ref _damageAttachment, value);
        }

        public string FileName => DamageAttachment.DAA_FileName;
        public byte[] ImageSource => DamageAttachment.DAA_Image;

        /// <summary>
        /// Delete is offered only while XXX_Id is 0.
        /// </summary>
        public bool ShowDelete => DamageAttachment.XXX_Id == 0;

        public void OnDeleteCommand()
        {
            // Nothing happens when the parent's Value is not a collection of these wrappers.
            if (_parent.Value is ObservableCollection<DamageAttachmentViewModel> list)
            {
                list.Remove(this);

                // Items whose image is null or zero-length don't count, so a list left holding
                // only empty entries is treated as unchanged.
                if (!list.Any(x => x.ImageSource != null && x.ImageSource.Length > 0))
                    _parent.IsChanged = false;
            }
        }
    }
}
