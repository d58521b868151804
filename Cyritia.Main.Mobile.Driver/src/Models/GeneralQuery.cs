/*
 * Presents a question to the driver in one shape, whether it comes from a shipment's own query or
 * from a scan-time query, and turns the answer into the matching record. On the shipment path the
 * ShipmentQuery is kept, and PopulateShipmentQuery appends an answer to it. On the scan path
 * IsScan is set, and ToQueryAnswer builds a standalone ScanQueryAnswer. Both stamp the answer with
 * the last known position and with the office, resource and vehicle ids read from PersistentData
 * at call time.
 */
using System;
using System.Threading.Tasks;

using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.SyncData;
using static Cyritia.Main.Mobile.SyncData.ShipmentAnswer;

namespace Cyritia.Main.Mobile.Driver.Models
{
    public class GeneralQuery
    {
        PersistentData _persistentData;
        LocationManager _locationManager;

        /// <summary>
        /// Both services are fetched from the DependencyService on first access and then cached.
        /// </summary>
        PersistentData PersistentData => _persistentData ?? (_persistentData = DependencyService.Get<PersistentData>());
        LocationManager LocationManager => _locationManager ?? (_locationManager = DependencyService.Get<LocationManager>());

        public GeneralQuery(ShipmentQuery query, Item item)
        {
            Id = query.SHQ_Id;
            SHI_Id = item.Shipment.SHI_Id;
            OrderId = item.Shipment.SHI_DEL_Id;
            Question = query.SHQ_Question;
            // SHQ_IsBoolean is compared as a number, and only exactly 1 makes this a yes/no
            // question.
            IsBoolAnswer = query.SHQ_IsBoolean == 1;
            // A shipment query has a single pickup flag and a single delivery flag, so each one
            // feeds both the order and the shipment variant.
            AskOnOrderPickup = query.SHQ_AskOnPickup;
            AskOnOrderDelivery = query.SHQ_AskOnDelivery;
            AskOnShipmentPickup = query.SHQ_AskOnPickup;
            AskOnShipmentDelivery = query.SHQ_AskOnDelivery;
            ShipmentQuery = query;
        }

        public GeneralQuery(Query query, int orderId, int shi_id)
        {
            Id = query.QUE_Id;
            // Stored as text so it can be compared with the shipment constructor's OrderId, which
            // copies the text field SHI_DEL_Id.
            OrderId = orderId.ToString();
            SHI_Id = shi_id;
            Question = query.QUE_Question;
            Active = query.QUE_Active;
            IsBoolAnswer = query.QUE_BooleanAnswer;
            AskOnOrderPickup = query.QUE_AskOnOrderPickup;
            AskOnOrderDelivery = query.QUE_AskOnOrderDelivery;
            AskOnShipmentPickup = query.QUE_AskOnShipmentPickup;
            AskOnShipmentDelivery = query.QUE_AskOnShipmentDelivery;
            // ShipmentQuery stays null on this path, so PopulateShipmentQuery throws for a scan
            // query and ToQueryAnswer is the way to record its answer.
            IsScan = true;
        }

        public async Task<ShipmentQuery> PopulateShipmentQuery()
        {
            if (ShipmentQuery == null)
                throw new Exception("ShipmentQuery is null");

            // With no known position, latitude and longitude fall back to 0.
            var pos = await LocationManager.GetLastKnownPosition();

            // Each call appends another answer, so calling twice adds two answers to the same
            // query.
            ShipmentQuery.ShipmentAnswer.Add(new ShipmentAnswer()
            {
                SHR_BooleanAnswer = IsBoolAnswer ? BoolAnswer : null,
                SHR_StringAnswer = StringAnswer,
                SHR_SHI_Id = SHI_Id,
                SHR_SHQ_Id = Id,
                SHR_VHC_Id = VHC_Id,
                SHR_RES_Id = RES_Id,
                SHR_Latitude = pos?.POS_Latitude ?? 0,
                SHR_Longitude = pos?.POS_Longitude ?? 0,
            });

            return ShipmentQuery;
        }

        public async Task<ScanQueryAnswer> ToQueryAnswer()
        {
            var pos = await LocationManager.GetLastKnownPosition();

            // For a free-text question only the boolean answer is nulled; StringAnswer is passed
            // on unchanged whatever the question type.
            return new ScanQueryAnswer()
            {
                SQA_BooleanAnswer = IsBoolAnswer ? BoolAnswer : null,
                SQA_StringAnswer = StringAnswer,
                OFF_Id = OFF_Id,
                SQA_RES_Id = RES_Id,
                SQA_VHC_Id = VHC_Id,
                SQA_SHI_Id = SHI_Id,
                SQA_SHQ_Id = Id,
                SQA_Latitude = pos?.POS_Latitude ?? 0,
                SQA_Longitude = pos?.POS_Longitude ?? 0,
            };
        }

        public int Id { get; set; }
        public int SHI_Id { get; set; }
        public string OrderId { get; set; }
        public string Question { get; set; }
        public bool? Active { get; set; }
        public bool IsBoolAnswer { get; set; }
        public bool? BoolAnswer { get; set; }
        public string StringAnswer { get; set; }
        /// <summary>
        /// These three ids are read from PersistentData on every access, not captured at
        /// construction.
        /// </summary>
        public int OFF_Id => PersistentData.OFF_Id;
        public int RES_Id => PersistentData.RES_Id;
        public int VHC_Id => PersistentData.VHC_Id;
        public bool AskOnOrderPickup { get; set; }
        public bool AskOnOrderDelivery { get; set; }
        public bool AskOnShipmentPickup { get; set; }
        public bool AskOnShipmentDelivery { get; set; }
        public bool IsScan { get; set; }
        public bool IsMulti { get; set; }
        public ShipmentQuery ShipmentQuery { get; set; }

        public override bool Equals(object obj)
        {
            // Id, the ask flags and the answers are ignored, so two queries with the same question
            // text on the same shipment and order are equal.
            if (obj is GeneralQuery query)
                return query.SHI_Id == SHI_Id && query.OrderId == OrderId && query.Question == Question;

            return false;
        }

        public override int GetHashCode()
        {
            // Uses the same fields that Equals compares, so equal queries hash alike.
            return SHI_Id.GetHashCode() ^ OrderId.GetHashCode() ^ (Question?.GetHashCode() ?? 0);
        }
    }
}
