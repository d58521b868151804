/*
 * Runs the Xamarin Community Toolkit's one-time initialization through a small sealed class
 * declared inside the toolkit's own namespace.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Adjusted;
using Xamarin.CommunityToolkit.Helpers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using Microsoft.AspNetCore.SignalR.Client;
using Cyritia.Main.Mobile.SyncData.SyncBase;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.Data.Infos;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.Data.Objects;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Collect;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Inventory;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.Data.Types;
using Application = Xamarin.Forms.Application;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.UI.DataTemplateSelectors;

namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// An instance method with no state, so a caller must first create an XCTInitCaller; the
        /// method only forwards to XCT.Init and returns nothing.
        /// </summary>
        public void CallInit()
        {
            Xamarin.CommunityToolkit.Helpers.XCT.Init();
        }
    }
}
