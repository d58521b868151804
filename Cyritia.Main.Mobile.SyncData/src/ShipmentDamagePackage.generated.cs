/*
 * Holds one package entry of a damage record as a change-tracked sync object. ShipmentDamage keeps
 * these in its DamagePackages list, writes each one inside its own binary block and creates
 * missing ones while reading. Only SDP_SPA_Id has a property number, so it is the only value this
 * class's binary code writes.
 */
using System;
using System.Security.Cryptography;

using Cyritia.Main;
using Cyritia.Main.Mobile.SyncData;
using Cyritia.Main.AdjustedTime;

using static Cyritia.Main.Mobile.SyncData.SyncBase;

namespace Cyritia.Main.Mobile.SyncData
{
    public class ShipmentDamagePackage : Cyritia.Main.Mobile.SyncData.SyncBase, IShipmentDamage
    {
	    protected int _SDP_SPA_Id;
	    protected int _SDP_ACD_OFF_Id;
	    protected int _SDP_ACD_Id;
		

        public enum PropertyNumbers
        {
	        SDP_SPA_Id = 1,
        };

        public ShipmentDamagePackage() 
        {
        }

        public override SyncBase.Tables Table
        {
            get { return SyncBase.Tables.ShipmentDamagePackage; }
        }

	public ShipmentDamage ShipmentDamage { get; set; }
		

        public int SDP_SPA_Id
        {
            get { return _SDP_SPA_Id; }    
            set
            {
                if (_SDP_SPA_Id != value)
                {
	                RegisterChange((int)PropertyNumbers.SDP_SPA_Id, value, "SDP_SPA_Id");
                    _SDP_SPA_Id = value;
                    SetDataChanged(true, "SDP_SPA_Id");
                }
            }
        }

        /// <summary>
        /// The ACD pair is set by the parent when it creates a child. These setters call
        /// SetDataChanged but not RegisterChange, and SerializeV2 does not write either value.
        /// </summary>
        public int SDP_ACD_OFF_Id
        {
            get { return _SDP_ACD_OFF_Id; }    
            set
            {
                if (_SDP_ACD_OFF_Id != value)
                {
                    _SDP_ACD_OFF_Id = value;
                    SetDataChanged(true, "SDP_ACD_OFF_Id");
                }
            }
        }

        public int SDP_ACD_Id
        {
            get { return _SDP_ACD_Id; }    
            set
            {
                if (_SDP_ACD_Id != value)
                {
                    _SDP_ACD_Id = value;
                    SetDataChanged(true, "SDP_ACD_Id");
                }
            }
        }

        /// <summary>
        /// Same pattern as the parent: nothing is written when HasChanges is false, and the
        /// position rewinds to the block start when no data item was added, so an unchanged package
        /// leaves no empty block.
        /// </summary>
        public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
        {
            if (!this.HasChanges(method, includeAll))
            {
                return; 
            }

            long checkPosition = bs.Position;
            long dataItemsSerialized = bs.DataItemsSerialized;
            
            SerializeV2StartTable(bs);
            
            SerializeV2BasicTableData(bs, includeAll);

            SerializeV2Data(bs, (int)PropertyNumbers.SDP_SPA_Id,	    SDP_SPA_Id,	  0, includeAll);

            SerializeChanges(bs, method, os);
            
            SerializeV2EndTable(bs);

            if (bs.DataItemsSerialized == dataItemsSerialized)
            {
                bs.Position = checkPosition;
            }
            
            if (method == SerializeMethod.FileDiff)
            {
                this.SerializedToFile = true;
            }
        }

        /// <summary>
        /// Only SDP_SPA_Id is handled, and it goes through the setter, so a real change is
        /// registered. Other numbers are ignored.
        /// </summary>
        protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
        {
            switch ((PropertyNumbers) propertyNumber)
            {
				case PropertyNumbers.SDP_SPA_Id:
                    SDP_SPA_Id = (int)data;
                    break;
            }
        }

        /// <summary>
        /// No time values are held here, so there is nothing to shift.
        /// </summary>
        public override void AdjustTimes(Int64 ticks)
        {
        }

    }
}
