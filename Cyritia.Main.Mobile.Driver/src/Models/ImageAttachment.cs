/*
 * Holds one captured photo with its name and comment, and files it into one of three places chosen
 * by AttachmentKind. Those places are a shipment's attachment list, a Change's damage-attachment
 * collection, or a proof-of-delivery view model. Save dispatches to the matching AddTo method and
 * keeps the same instance from being stored twice. On success it broadcasts an
 * ImageAttachmentSavedMessage carrying the item id and kind. Setting Data also raises change
 * notification for Image, which builds a new stream over Data whenever the image source asks for
 * one.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Messaging;

using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.SyncData;
using static Cyritia.Main.Mobile.SyncData.ObjectCreator;

namespace Cyritia.Main.Mobile.Driver.Models
{
    public class ImageAttachment : BaseViewModel
    {
        public enum Kind
        {
            Shipment,
            Change,
            POD
        }

        /// <summary>
        /// Set before a save attempt and reset afterwards unless a destination accepted the photo,
        /// so an exception or a false result allows a retry.
        /// </summary>
        bool _saved;

        public ImageSource Image => ImageSource.FromStream(() =>
        {
            return new MemoryStream(Data);
        });

        byte[] _data;
        public byte[] Data
        {
            get => _data;
            set => SetProperty(ref _data, value, () => OnPropertyChanged(nameof(Image)));
        }

        string _comment;
        public string Comment
        {
            get => _comment;
            set => SetProperty(ref _comment, value);
        }

        string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        Kind _kind;
        public Kind AttachmentKind
        {
            get => _kind;
            set => SetProperty(ref _kind, value);
        }

        Change _change;
        public Change Change
        {
            get => _change;
            set => SetProperty(ref _change, value);
        }

        ProofOfDeliveryViewModel _POD;
        public ProofOfDeliveryViewModel POD
        {
            get => _POD;
            set => SetProperty(ref _POD, value);
        }

        /// <summary>
        /// Stores the photo at most once per instance; after a failed save a later call tries again.
        /// </summary>
        public async Task<bool> Save(string itemId)
        {
            if (_saved)
                return true;

            // Raising the flag before the await means a second call that arrives while the first
            // is still awaiting returns true without saving again.
            _saved = true;

            bool imageSaved = false;

            try
            {
                if (_kind == Kind.Shipment)
                {
                    // Only the Shipment kind loads the item, so itemId is used only here and in
                    // the message.
                    Item item = await DataStore.GetItemAsync(itemId);
                    imageSaved = AddToShipment(item);
                }

                if (_kind == Kind.Change)
                {
                    imageSaved = AddToChange();
                }

                if (_kind == Kind.POD)
                {
                    imageSaved = AddToPOD();
                }
            }
            finally
            {
                // This also runs when an exception is thrown, and the exception still reaches the
                // caller.
                if (!imageSaved)
                    _saved = false;
            }

            // No message is sent when the save fails.
            if (imageSaved)
                WeakReferenceMessenger.Default.Send(new ImageAttachmentSavedMessage(Tuple.Create(itemId, _kind)));

            return imageSaved;
        }

        public bool AddToShipment(Item item)
        {
            // A blank name or missing image rejects the attachment before the order id is checked.
            if (string.IsNullOrWhiteSpace(Name) || (Data?.Length ?? 0) == 0)
                return false;

            // SHI_DEL_Id is text, and a non-numeric value returns false without adding anything.
            if (int.TryParse(item.Shipment.SHI_DEL_Id, out var orderId))
            {
                var attachment = InjectedObjectOrDefault.CreateAttachmentObject(Name, Comment, Data, orderId, 7);

                item.Shipment.ShipmentAttachment.Add(attachment);

                // Tells the proxy there is new data to sync once the attachment is in the
                // shipment's list.
                ServerProxy.NewDataToSync();

                return true;
            }

            return false;
        }

        public bool AddToChange()
        {
            if (Change != null)
            {
                var damageAttachment = Cyritia.Main.Mobile.SyncData.ObjectCreator.InjectedObjectOrDefault.CreateDamageAttachmentObject(Name, Comment, Data);

                // An existing collection gets the new wrapper. A null Value on a Change typed for
                // that collection gets a new collection holding it. Any other Value leaves the
                // attachment unadded, but the method still returns true and marks the Change
                // changed.
                if (Change.Value is ObservableCollection<DamageAttachmentViewModel> list)
                {
                    list.Add(new DamageAttachmentViewModel(Change, damageAttachment));
                    // nameof yields "Value", and the notification is raised on this object rather
                    // than on the Change.
                    OnPropertyChanged(nameof(Change.Value));
                }
                else if (Change.Value == null && Change.ValueType == typeof(ObservableCollection<DamageAttachmentViewModel>))
                {
                    Change.Value = new ObservableCollection<DamageAttachmentViewModel>()
                    {
                        new DamageAttachmentViewModel(Change, damageAttachment)
                    };
                }

                Change.IsChanged = true;

                return true;
            }

            return false;
        }

        public bool AddToPOD()
        {
            if (POD != null)
            {
                // Hands over both the raw bytes and the current Image source; this kind does not
                // check the name or whether Data is empty.
                POD.Image = Data;
                POD.ImageSource = Image;

                return true;
            }

            return false;
        }
    }
}
