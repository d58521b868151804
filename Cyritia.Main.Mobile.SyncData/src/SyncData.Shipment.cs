/*
 * Rebuilds a Shipment's state from an ObjectData whose fields are keyed by short one-character
 * codes. LocalDeserialize first records whether the shipment was revoked and lets DeserializeId
 * handle the identifier. Only then does it check ContainsData. When data is present, it resets
 * every listed field to a default and overwrites each one whose code appears in o.Fields. The
 * revoked value taken at the start is compared with the new one in two places: while reading the
 * revoke code, to clear Confirmed, and after reading, to set Unrevoked. The call counters and the
 * SyncRequired flag are the state it updates beyond the shipment's own fields.
 */
using System;

namespace Cyritia.Main.Mobile.SyncData
{
    public partial class Shipment : SyncBase
    {
        /// <summary>
        /// Gets its result by a full replace rather than a merge: defaults first, then only the
        /// codes present in o. The method parameter matters only for the revoke check, where a File
        /// source does not clear Confirmed.
        /// </summary>
        public void LocalDeserialize(ObjectData o, SerializeMethod method)
        {
            // The revoked state must be captured here because the reset below sets _SAS_Revoked to
            // false. Without this copy, both the check inside case "Z" and the final unrevoke
            // check would compare against the reset value instead of the state before this call.
            bool revoked = this._SAS_Revoked;

            // Counted on every call, even when the object carries no data; _deserializeItemCount
            // below counts only the calls that do. The difference between the two counters is the
            // number of id-only calls.
            _totalDeserializeItemCount++;
            this.DeserializeId(o, method);
            // When this is false, no shipment field is touched. Because _SAS_Revoked then still
            // equals revoked, the unrevoke check below cannot fire, and only the Response check
            // can change anything.
            if (ContainsData)
            {  
                _deserializeItemCount++;

                // clean old data
                this._SHI_DEL_Id_Consignment = 0;
                // Since every field is reset before reading, a code missing from o.Fields leaves
                // its field at the default rather than its previous value. For example, an object
                // without "X" ends with _SHI_Message as "". _SHI_ShipmentId is not reset in this
                // list, so it keeps its old value when "h" is absent.
                this._SHI_ADR_Id_From = 0;
                this._SHI_ADR_Id_To = 0;
                this._SHI_ADR_Id_DeliveryFrom = 0;
                this._SHI_ADR_Id_DeliveryTo = 0;
                this._SHI_SMT_Id = 0;
                this._SHI_RES_OFF_Id = 0;
                this._SHI_RES_Id = 0;
                this._SHI_SHS_Id = 0;
                this._SAS_ShortId = 0;
                // new DateTime() is DateTime.MinValue, the default used here to mean no date was
                // received.
                this._SHI_OrderDate = new DateTime();
                this._SHI_ShipmentDate = new DateTime();
                this._SHI_EarliestPickupTime = new DateTime();
                this._SHI_EarliestDeliveryTime = new DateTime();
                this._SHI_LatestPickupTime = new DateTime();
                this._SHI_LatestDeliveryTime = new DateTime();
                this._SHI_Customer = "";
                this._SHI_CustomerCode = "";
                this._SHI_CustomerReference = "";
                this._SHI_CustomerReferencePhone = "";
                this._SHI_CustomerReferenceMobilePhone = "";
                this._SHI_ServiceType = "";
                this._SHI_ServiceTypeCode = "";
                this._SHI_VehicleType = "";
                this._SHI_VehicleTypeCode = "";
                this._SHI_ProjectCode = "";
                this._SHI_Products = "";
                this._SHI_FreightBill = "";
                this._SHI_ProjectNumber = "";
                this._SHI_CustomerProject = "";
                this._SHI_GoodsType = "";
                this._SHI_TimeMinutes = 0;
                this._SHI_DistanceKM = 0;
                this._SHI_OdometerStart = 0;
                this._SHI_OdometerEnd = 0;
                // new decimal() is 0m, the same value as the literal 0 used for the other numeric
                // fields.
                this._SHI_Volume = new decimal();
                this._SHI_Area = new decimal();
                this._SHI_LoadMeter = new decimal();
                this._SHI_Weight = new decimal();
                this._SHI_ExtraDimension1 = new decimal();
                this._SHI_ExtraDimension2 = new decimal();
                this._SHI_ExtraDimension3 = new decimal();
                this._SHI_ExtraDimension4 = new decimal();
                this._SHI_ExtraDimension5 = new decimal();
                this._SHI_FuelUsageStart = 0;
                this._SHI_FuelUsageEnd = 0;
                this._SHI_Packages = 0;
                this._SHI_Order = 0;
                this._SHI_ExtraId1 = "";
                this._SHI_ExtraId2 = "";
                this._SHI_ExtraId3 = "";
                this._SHI_ExtraId4 = "";
                this._SHI_ExtraId5 = "";
                this._SHI_ExternalMessage = "";
                this._SHI_Message = "";
                this._SHI_SenderInstruction = "";
                this._SHI_DriverMessage = "";
                this._SHI_ExternalId = "";
                this._SHI_ConsignmentExternalId = "";
                // With this reset, a previously revoked shipment whose new data lacks "Z" comes
                // out not revoked, and the check after the loop then marks it as unrevoked.
                this._SAS_Revoked = false;
                this._SAS_RevokedConfirmed = false;
                this._SHI_ServiceType = "";
                this._SHI_DEL_Id = "";
                this._SHI_Locked = false;
 
                // The address indexes default to 1, not 0 like the other integer fields, so an
                // object without "q" or "r" leaves them at 1.
                this._SHI_AddressIndexFrom = 1;
                this._SHI_AddressIndexTo = 1;
                this._SHS_Completed = false;
                this._SHI_PodNameMandatory = false;
                this._SHI_PodSignatureMandatory = false;
                this._SHI_PodRemarkMandatory = false;
                this._SHI_SenderReference = "";
                this._SHI_ReceiverReference = "";
                // _driverSortOrder is cleared with the other fields, so a missing "8" puts the
                // shipment back at sort order 0.
                this._driverSortOrder = 0;
                this._SHI_CustomerProjectDescr = "";
                this._SHI_EstimatedPickupTime = new DateTime();
                this._SHI_EstimatedDeliveryTime = new DateTime();
                this._SHI_AutomaticEstimatedPickupTime = new DateTime();
                this._SHI_AutomaticEstimatedDeliveryTime = new DateTime();
                this._SHI_WarnIfEarlyPickup = false;

                // read all fields
                foreach(FieldData fd in o.Fields)
                {
                    // Codes are matched as exact, case-sensitive strings, so "A" and "a" are
                    // distinct and "a" is not handled. A code with no case is skipped because
                    // there is no default branch. If a code repeats, the last occurrence wins.
                    switch(fd.Code)
                    {
                    #region all codes
                        case "A":
                            // This is the only case that assigns through the property instead of
                            // the backing field. Any logic in the SHI_ADR_Id_From setter runs
                            // here, while the other cases bypass their setters.
                            this.SHI_ADR_Id_From = GetInt(fd.Value); 
                            break;
                        case "B": 
                            this._SHI_ADR_Id_To = GetInt(fd.Value); 
                            break;
                        case "D": 
                            this._SHI_SMT_Id = GetInt(fd.Value); 
                            break;
                        case "E": 
                            this._SHI_RES_Id = GetInt(fd.Value); 
                            break;
                        case "F": 
                            this._SHI_SHS_Id = GetInt(fd.Value); 
                            break;
                        case "G": 
                            this._SAS_ShortId = GetInt(fd.Value); 
                            break;
                        case "H": 
                            this._SHI_OrderDate = GetDateTime(fd.Value); 
                            break;
                        case "I": 
                            this._SHI_LatestPickupTime = GetDateTime(fd.Value); 
                            break;
                        case "J": 
                            this._SHI_LatestDeliveryTime  = GetDateTime(fd.Value); 
                            break;
                        case "K": 
                            this._SHI_Customer = fd.Value; 
                            break;
                        case "L": 
                            this._SHI_CustomerCode = fd.Value;
                            break;
                        case "M": 
                            this._SHI_ServiceType  = fd.Value; 
                            break;
                        case "N": 
                            this._SHI_VehicleType = fd.Value; 
                            break;
                        case "O": 
                            this._SHI_FreightBill = fd.Value; 
                            break;
                        case "P": 
                            this._SHI_TimeMinutes = GetDecimal(fd.Value); 
                            break;
                        case "Q": 
                            this._SHI_DistanceKM = GetDecimal(fd.Value); 
                            break;
                        case "R": 
                            this._SHI_Volume = GetDecimal(fd.Value); 
                            break;
                        case "S": 
                            this._SHI_Area = GetDecimal(fd.Value); 
                            break;
                        case "T": 
                            this._SHI_LoadMeter = GetDecimal(fd.Value); 
                            break;
                        case "U": 
                            this._SHI_Weight = GetDecimal(fd.Value); 
                            break;
                        case "V": 
                            this._SHI_Packages  = GetInt(fd.Value); 
                            break;
                        case "W": 
                            this._SHI_ExternalMessage  = fd.Value; 
                            break;
                        case "X": 
                            this._SHI_Message = fd.Value; 
                            break;
                        case "Y": 
                            this._SHI_ExternalId = fd.Value; 
                            break;
                        case "Z": 
                            this._SAS_Revoked  = GetBool(fd.Value);
                        // Confirmed is cleared only when three things hold: the data did not come
                        // from a file, the new value is revoked, and the shipment was not revoked
                        // before this call. For example, with revoked=false and "Z" true, network
                        // data clears Confirmed, but file data leaves it unchanged. A shipment
                        // that was already revoked keeps its Confirmed value.
                        if (method != SerializeMethod.File && this._SAS_Revoked && !revoked)
                            {
                            // This is a revoked edit, and it is not already revoked.
                            // Set Confirmed = false to ensure that
                            // only the most recent shipment will be shown.
                                Confirmed = false;
                            }
                            break;
                        case "b": 
                            this._SHI_ServiceTypeCode = fd.Value; 
                            break;
                        case "c": 
                            this._SHI_VehicleTypeCode = fd.Value; 
                            break;
                        case "d": 
                            this._SHI_Products = fd.Value; 
                            break;
                        case "e": 
                            this._SHI_GoodsType = fd.Value; 
                            break;
                        case "f":
                            this._SHI_DriverMessage = fd.Value;
                            break;
                        case "g": 
                            this._SHI_RES_OFF_Id = GetInt(fd.Value); 
                            break;
                        case "h": 
                            this._SHI_ShipmentId = fd.Value; 
                            break;
                        case "i": 
                            this._SHI_DEL_Id = fd.Value; 
                            break;
                        case "j": 
                            this._SHI_CustomerReference = fd.Value; 
                            break;
                        case "k": 
                            // The revoke confirmation is read independently of "Z". It is not
                            // cross-checked against _SAS_Revoked, so it can be true on a shipment
                            // that is not revoked.
                            this._SAS_RevokedConfirmed  = GetBool(fd.Value); 
                            break;
                        case "l": 
                            this._SHI_FuelUsageStart = GetDecimal(fd.Value);
                            break;
                        case "m": 
                            this._SHI_FuelUsageEnd = GetDecimal(fd.Value);
                            break;
                        case "n": 
                            this._SHI_OdometerStart = GetDecimal(fd.Value);
                            break;
                        case "o": 
                            this._SHI_OdometerEnd = GetDecimal(fd.Value);
                            break;
                        case "p": 
                            this._SHI_ProjectNumber  = fd.Value; 
                            break;
                        case "q": 
                            // This overrides the default of 1 set above. Whatever integer GetInt
                            // returns is stored as is, with no range check in this method.
                            this._SHI_AddressIndexFrom = GetInt(fd.Value); 
                            break;
                        case "r": 
                            this._SHI_AddressIndexTo= GetInt(fd.Value); 
                            break;
                        case "s": 
                            this._SHI_ProjectCode = fd.Value; 
                            break;
                        case "t": 
                            this._SHI_CustomerProject = fd.Value; 
                            break;
                        case "u": 
                            this._SHI_ShipmentDate = GetDateTime(fd.Value); 
                            break;
                        case "v": 
                            this._SHI_ADR_Id_DeliveryFrom = GetInt(fd.Value); 
                            break;
                        case "x": 
                            this._SHI_ADR_Id_DeliveryTo = GetInt(fd.Value); 
                            break;
                        case "y":
                            // Shipment completed flag
                            _SHS_Completed = GetBool(fd.Value); 
                            break;
                        case "z":
                            _SHI_PodNameMandatory = GetBool(fd.Value); 
                            break;
                        case "9":
                            _SHI_PodSignatureMandatory = GetBool(fd.Value); 
                            break;
                        case "8":
                            // The sort order is taken straight from the data, so the sending side
                            // decides the driver's ordering on every full update.
                            _driverSortOrder = GetInt(fd.Value); 
                            break;
                        case "7":
                            _SHI_DEL_Id_Consignment = GetInt(fd.Value); 
                            break;
                        case "*":
                            _SHI_ConsignmentExternalId = fd.Value; 
                            break;
                        case "-":
                            _SHI_SenderInstruction= fd.Value; 
                            break;
                        case "+":
                            _SHI_Locked = GetBool(fd.Value); 
                            break;
                        // The codes from here to "Ö" are non-ASCII letters. Because matching is
                        // exact string equality, the incoming code text must keep these characters
                        // unchanged for the extra dimensions and the remark flag to be read.
                        case "å":
                            this._SHI_ExtraDimension1 = GetDecimal(fd.Value);
                            break;
                        case "ä":
                            this._SHI_ExtraDimension2 = GetDecimal(fd.Value);
                            break;
                        case "ö":
                            this._SHI_ExtraDimension3 = GetDecimal(fd.Value);
                            break;
                        case "Å":
                            this._SHI_ExtraDimension4 = GetDecimal(fd.Value);
                            break;
                        case "Ä":
                            this._SHI_ExtraDimension5 = GetDecimal(fd.Value);
                            break;
                        case "Ö":
                            _SHI_PodRemarkMandatory = GetBool(fd.Value); 
                            break;
                        case "(":
                            _SHI_SenderReference = fd.Value; 
                            break;
                        case ")":
                            _SHI_ReceiverReference = fd.Value; 
                            break;
                        case "[":
                            _SHI_EarliestPickupTime = GetDateTime(fd.Value); 
                            break;
                        case "]":
                            _SHI_EarliestDeliveryTime = GetDateTime(fd.Value); 
                            break;
                        case "{":
                            _SHI_Order = GetInt(fd.Value); 
                            break;
                        case "}":
                            // This is the last code handled. Codes not listed in this switch leave
                            // their fields at the defaults set above.
                            _SHI_WarnIfEarlyPickup = GetBool(fd.Value); 
                            break;
                        #endregion
                    }
                }
            }
            // Fires only on a transition from revoked to not revoked within this call. For
            // example, revoked=true before the call and "Z" false or absent in the new data gives
            // Unrevoked = true. This method only ever sets Unrevoked to true; it never clears it.
            if (revoked && !this._SAS_Revoked)
            {
                this.Unrevoked = true;
            } 
            
            // Runs whether or not the object contained data, so an id-only response still clears
            // SyncRequired.
            if (Response)
            {
                SyncRequired = false;
            }
        }
    }
}
