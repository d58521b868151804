/*
 * SystemStatus holds nullable counters, a latest-change time and the latest ResourceStatusLog, and
 * derives one of three fixed key strings from that log.
 */
using System;
using Cyritia.Main.Mobile.Driver.DataMobile;
using RST_ResourceStatusType = Cyritia.Main.Mobile.SyncData.ResourceStatusLog.RST_ResourceStatusType;

namespace Cyritia.Main.Mobile.Driver.Models
{
    public class SystemStatus
    {
        public int? ShipmentCount { get; set; }

        public int? NewShipments { get; set; }

        public int? RevokedShipments { get; set; }

        public int? NewMessages { get; set; }

        public DateTime? LatestStatusChangeAt { get; set; }

        public ResourceStatusLog LatestStatus { get; set; }

        /// <summary>
        /// Starts from the work key and switches only for the StartLunch and StartBreak types; when
        /// LatestStatus is null, ?. yields null, which matches neither type, so the work key is
        /// returned.
        /// </summary>
        public string LatestStatusText
        {
            get
            {
                var text = "Notification_Text_Work";

                if (LatestStatus?.RSL_RST_Id == RST_ResourceStatusType.StartLunch)
                {
                    text = "Notification_Text_Lunch";
                }
                else if (LatestStatus?.RSL_RST_Id == RST_ResourceStatusType.StartBreak)
                {
                    text = "Notification_Text_Break";
                }

                return text;
            }
        }
    }
}
