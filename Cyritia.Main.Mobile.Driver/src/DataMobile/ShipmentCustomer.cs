using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    /// <summary>
    /// Driver-side customer, with the customer's logo for the shipment designs.
    /// </summary>
    public class ShipmentCustomer : SyncData.ShipmentCustomer
    {
        private bool _imageRequested;

        #region Public Properties

        /// <summary>
        /// The logo (CUS_IMG_Id) from the container's customer images. A logo not yet on the
        /// device is fetched once in the background and kept there; until then this is null.
        /// </summary>
        public ImageSource Source
        {
            get
            {
                var serverProxy = DependencyService.Get<ServerProxy>();
                if (CUS_IMG_Id == 0 || serverProxy?.DataContainer == null)
                {
                    return null;
                }

                var image = serverProxy.DataContainer.GetCustomerImageWithId(CUS_IMG_Id);
                if (image == null)
                {
                    if (!_imageRequested)
                    {
                        _imageRequested = true;
                        Task.Run(() => FetchImage(serverProxy));
                    }

                    return null;
                }

                return ImageSource.FromStream(() => new MemoryStream(image.GetImage()));
            }
        }

        #endregion Public Properties

        #region Private Methods

        private void FetchImage(ServerProxy serverProxy)
        {
            try
            {
                var json = serverProxy.GetImage(OFF_Id, CUS_IMG_Id);
                var image = string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<SyncData.Image>(json);
                if (image != null && !string.IsNullOrEmpty(image.IMG_Data))
                {
                    image.IMG_Id = CUS_IMG_Id;
                    serverProxy.DataContainer.CustomerImages.Add(image);
                    OnPropertyChanged(nameof(Source));
                }
            }
            catch (Exception ex)
            {
                Util.LogError(ex);
            }
        }

        #endregion Private Methods
    }
}
