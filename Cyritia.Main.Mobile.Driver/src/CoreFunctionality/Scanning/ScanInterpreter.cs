/*
 * Turns a server scan response string into a typed object: a ScanResult, a list of integer ids, a
 * LoadCarrier, or null. JSON is tried first, with the target type chosen by the message type. If
 * deserialization throws, the string is treated as Base64 of a binary message: its header is
 * parsed and its text body is split into rows of tab-separated fields. The first field of each row
 * is a tag. A DEL row carries one delivery's fields by position, and the PSS rows after it attach
 * packages to that most recent delivery. Callers cast the returned object according to the message
 * type they passed in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning
{
    public class ScanInterpreter
    {
        public static object InterpretData(string data, BinaryMessage.MessageTypes messageType)
        {

            // Blank input and an empty JSON array both return null without any parsing.
            if (!string.IsNullOrWhiteSpace(data) && data != "[]")
            {
                try
                {
                    // Message types not listed fall out of the switch and return null even for
                    // non-empty data. Only a thrown deserialization leads to the legacy path, and
                    // any exception from that path, such as invalid Base64, is not caught here and
                    // reaches the caller.
                    switch (messageType)
                    {
                        case BinaryMessage.MessageTypes.OnlineScanFindAndUpdate:
                        case BinaryMessage.MessageTypes.FindAndUpdateLoadCarrierPackageId:
                            return JsonConvert.DeserializeObject<ScanResult>(data);
                        case BinaryMessage.MessageTypes.OnlineScanUpdateSpecificPackage:
                        case BinaryMessage.MessageTypes.OnlineScanUpdateSpecificDelivery:
                            // A JSON list such as [12,15] yields those two ids.
                            return JsonConvert.DeserializeObject<List<int>>(data);
                        case BinaryMessage.MessageTypes.GetActiveLoadCarrier:
                        case BinaryMessage.MessageTypes.ResetLoadCarrier:
                            return JsonConvert.DeserializeObject<LoadCarrier>(data);
                    }
                }
                catch
                {
                    //Not JSON => LEGACY
                    return InterpretBinaryData(data);
                }
            }
            return null;
        }

        private static object InterpretBinaryData(string data)
        {
            // The branches below use the message type read from the decoded header, not the type
            // the caller passed in.
            var parsedBinaryMsg = Util.ParseBinaryHeader(System.Convert.FromBase64String(data));

            if (parsedBinaryMsg.MessageType == BinaryMessage.MessageTypes.OnlineScanFindAndUpdate)
            {
                return ParseStringScanResult(parsedBinaryMsg);
            }
            else if (parsedBinaryMsg.MessageType == BinaryMessage.MessageTypes.OnlineScanUpdateSpecificPackage ||
                    parsedBinaryMsg.MessageType == BinaryMessage.MessageTypes.OnlineScanUpdateSpecificDelivery)
            {
                return ParseStringScanPackageOrDelivery(parsedBinaryMsg);
            }
            // A header of any other type gives null.
            return null;
        }

        /// <summary>
        /// Builds one ScanResult from all rows. R, UNDO, UPS, UFS, PSC and FBS rows set fields on
        /// the result itself, while DEL and PSS rows build its delivery list. It returns null when
        /// the header type is not OnlineScanFindAndUpdate, or after logging any exception that
        /// escapes the row loop.
        /// </summary>
        private static ScanResult ParseStringScanResult(BinaryMessage binaryMessage)
        {
            try
            {
                if (binaryMessage.MessageType != BinaryMessage.MessageTypes.OnlineScanFindAndUpdate)
                    return null;

                ScanResult scanResult = new ScanResult();
                ScanResultDelivery scanResultDelivery = null;

                // Splitting on either \n or \r turns a CRLF line ending into an empty row between
                // the two characters, and the whitespace check below skips that row.
                var rows = Regex.Split(binaryMessage.DataString, "\n|\r");
                foreach (var row in rows)
                {
                    if (!string.IsNullOrWhiteSpace(row))
                    {
                        var splitRow = row.Split('\t');
                        // Rows with fewer than two tab-separated fields are ignored, so a bare
                        // UNDO tag with no second field does not set UndoScan.
                        if (splitRow.Length >= 2)
                        {
                            if (splitRow[0] == "R")
                            {
                                // Casting an int to an enum accepts any value, including values
                                // that have no named member.
                                scanResult.Result = (Enums.ScanResult)Util.IntegerOrZero(splitRow[1]);
                            }
                            else if (splitRow[0] == "UNDO")
                            {
                                scanResult.UndoScan = true;
                            }
                            else if (splitRow[0] == "UPS")
                            {
                                scanResult.UPS_Id = Util.IntegerOrZero(splitRow[1]);
                            }
                            else if (splitRow[0] == "UFS")
                            {
                                scanResult.UFS_Id = Util.IntegerOrZero(splitRow[1]);
                            }
                            //DELIVERY INFO AFTER THIS
                            else if (splitRow[0] == "DEL")
                            {
                                // Each DEL row starts a new delivery, and the PSS rows that follow
                                // attach to it until the next DEL row.
                                scanResultDelivery = new ScanResultDelivery();

                                // Fields are read by fixed index, and indexes 5 and 9 are skipped.
                                // A row shorter than an index throws IndexOutOfRangeException at
                                // that field, which is logged here. For example, a row with 20
                                // fields fills up to index 19 and leaves later properties at their
                                // defaults.
                                try
                                {
                                    scanResultDelivery.Result = (Enums.ScanResult)Util.IntegerOrZero(splitRow[1]);
                                    scanResultDelivery.OFF_Id = Util.IntegerOrZero(splitRow[2]);
                                    scanResultDelivery.DEL_Id = Util.IntegerOrZero(splitRow[3]);
                                    scanResultDelivery.K2SHI_Id = Util.IntegerOrZero(splitRow[4]);
                                    scanResultDelivery.SHI_Id = Util.IntegerOrZero(splitRow[6]);
                                    scanResultDelivery.SPA_Id = Util.IntegerOrZero(splitRow[7]);
                                    scanResultDelivery.DEL_FreightBill = splitRow[8];
                                    scanResultDelivery.ADR_AddrLine1To = splitRow[10];
                                    scanResultDelivery.ADR_CityTo = splitRow[11];
                                    scanResultDelivery.ADR_AddrLine1From = splitRow[12];
                                    scanResultDelivery.ADR_CityFrom = splitRow[13];
                                    scanResultDelivery.DEL_ReceiverReference = splitRow[14];
                                    // bool.TryParse accepts "true" or "false" in any case. A
                                    // failed parse leaves the property unchanged, which for the
                                    // nullable CreditedToOtherResource means null.
                                    if (bool.TryParse(splitRow[15], out bool creditedToOtherResource))
                                    {
                                        scanResultDelivery.CreditedToOtherResource = creditedToOtherResource;
                                    }
                                    scanResultDelivery.CreditedToOtherResourceResource = splitRow[16];
                                    scanResultDelivery.PAC_AlertMessage = splitRow[17];
                                    if (bool.TryParse(splitRow[18], out bool podNameAlwaysOptional))
                                    {
                                        scanResultDelivery.PodNameAlwaysOptional = podNameAlwaysOptional;
                                    }
                                    if (bool.TryParse(splitRow[19], out bool podRemarkAlwaysOptional))
                                    {
                                        scanResultDelivery.PodRemarkAlwaysOptional = podRemarkAlwaysOptional;
                                    }
                                    if (bool.TryParse(splitRow[20], out bool podSignatureAlwaysOptional))
                                    {
                                        scanResultDelivery.PodSignatureAlwaysOptional = podSignatureAlwaysOptional;
                                    }
                                    scanResultDelivery.ADR_StreetFrom = splitRow[21];
                                    scanResultDelivery.ADR_StreetNoFrom = splitRow[22];
                                    scanResultDelivery.ADR_ZipCodeFrom = splitRow[23];
                                    scanResultDelivery.ADR_EntreCodeFrom = splitRow[24];
                                    scanResultDelivery.ADR_PhoneFrom = splitRow[25];
                                    scanResultDelivery.ADR_StreetTo = splitRow[26];
                                    scanResultDelivery.ADR_StreetNoTo = splitRow[27];
                                    scanResultDelivery.ADR_ZipCodeTo = splitRow[28];
                                    scanResultDelivery.ADR_EntreCodeTo = splitRow[29];
                                    scanResultDelivery.ADR_PhoneTo = splitRow[30];
                                    if (bool.TryParse(splitRow[31], out bool requireAddressUpdate))
                                    {
                                        scanResultDelivery.DEL_RequireAddressUpdate = requireAddressUpdate;
                                    }
                                    // Indexes 32, 47, 48 and 49 are written to the enclosing
                                    // ScanResult, not to the delivery, so with several DEL rows
                                    // the last row that reaches each field decides its value.
                                    scanResult.PodCustomerDefaultPODType = Util.IntegerOrZero(splitRow[32]);
                                    scanResultDelivery.CUS_CustomerName = splitRow[33];
                                    scanResultDelivery.CUS_CustomerNumber = splitRow[34];
                                    scanResultDelivery.DEL_SenderReference = splitRow[35];
                                    scanResultDelivery.DEL_CalculatedVolume = Util.DecimalOrZero(splitRow[36]);
                                    scanResultDelivery.DEL_CalculatedArea = Util.DecimalOrZero(splitRow[37]);
                                    scanResultDelivery.DEL_CalculatedLoadMeter = Util.DecimalOrZero(splitRow[38]);
                                    scanResultDelivery.DEL_CalculatedWeight = Util.DecimalOrZero(splitRow[39]);
                                    scanResultDelivery.PAC_Weight = Util.DecimalOrZero(splitRow[40]);
                                    scanResultDelivery.PAC_LoadMeter = Util.DecimalOrZero(splitRow[41]);
                                    scanResultDelivery.PAC_Depth = Util.DecimalOrZero(splitRow[42]);
                                    scanResultDelivery.PAC_Width = Util.DecimalOrZero(splitRow[43]);
                                    scanResultDelivery.PAC_Height = Util.DecimalOrZero(splitRow[44]);
                                    scanResultDelivery.PAC_Quantity = Util.IntegerOrZero(splitRow[45]);
                                    scanResultDelivery.PAC_Volume = Util.DecimalOrZero(splitRow[46]);
                                    if (bool.TryParse(splitRow[47], out bool cusForceDelayReason))
                                    {
                                        scanResult.CUS_ForceDelayReasonOnDelay = cusForceDelayReason;
                                    }
                                    if (bool.TryParse(splitRow[48], out bool cusForceDamageOnDelay))
                                    {
                                        scanResult.CUS_ForceDamageOnDelay = cusForceDamageOnDelay;
                                    }
                                    // DateTime.TryParse uses the current culture. Unparsable text
                                    // leaves the previous value, which is DateTime.MinValue if
                                    // nothing set it before.
                                    if (System.DateTime.TryParse(splitRow[49], out System.DateTime SHI_LatestDeliveryTime))
                                    {
                                        scanResult.SHI_LatestDeliveryTime = SHI_LatestDeliveryTime;
                                    }
                                    if (bool.TryParse(splitRow[50], out bool otherResourceWarning))
                                    {
                                        scanResultDelivery.OtherResourceWarning = otherResourceWarning;
                                    }
                                    if (bool.TryParse(splitRow[51], out bool otherResourceBlocking))
                                    {
                                        scanResultDelivery.OtherResourceBlocking = otherResourceBlocking;
                                    }
                                    if (bool.TryParse(splitRow[52], out bool podPictureAlwaysOptional))
                                    {
                                        scanResultDelivery.PodPictureAlwaysOptional = podPictureAlwaysOptional;
                                    }
                                    scanResultDelivery.PAC_Area = Util.DecimalOrZero(splitRow[53]);
                                    if (bool.TryParse(splitRow[54], out bool podCommentAlwaysOptional))
                                    {
                                        scanResultDelivery.PodCommentAlwaysOptional = podCommentAlwaysOptional;
                                    }
                                    if (bool.TryParse(splitRow[55], out bool podLockMainPodType))
                                    {
                                        scanResultDelivery.PodLockMainPodType = podLockMainPodType;
                                    }
                                    // A comma list such as "3,7" becomes [3, 7]. An empty field
                                    // still gives a one-element list, because splitting an empty
                                    // string yields one empty piece.
                                    scanResultDelivery.QueryIds = splitRow[56].Split(',').Select(Util.IntegerOrZero).ToList();
                                    if (bool.TryParse(splitRow[57], out bool warnIfEarlyPickup))
                                    {
                                        scanResultDelivery.WarnIfEarlyPickup = warnIfEarlyPickup;
                                    }
                                    if (System.DateTime.TryParse(splitRow[58], out System.DateTime earliestPickUpTime))
                                    {
                                        scanResultDelivery.SHI_EarliestPickupDateTime = earliestPickUpTime;
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    Util.LogError(ex);
                                }

                                // This runs after the inner catch, so a delivery is recorded even
                                // when its row was short or malformed and only partly filled.
                                scanResult.Deliveries.Add(scanResultDelivery);
                            }
                            else if (splitRow[0] == "PSS")
                            {
                                // PSS rows that come before any DEL row are dropped.
                                if (scanResultDelivery != null)
                                {
                                    ScanResultDeliveryPackage scanResultDeliveryPackage = new ScanResultDeliveryPackage();
                                    scanResultDeliveryPackage.OFF_Id = Util.IntegerOrZero(splitRow[1]);
                                    scanResultDeliveryPackage.PAC_Id = Util.IntegerOrZero(splitRow[2]);
                                    // True when the third field converts to a positive integer,
                                    // and false for zero or below.
                                    scanResultDeliveryPackage.IsScannedHere = Util.IntegerOrZero(splitRow[3]) > 0;
                                    // Rows with five or more fields carry package details, and
                                    // index 5 is skipped. A row with 5 to 11 fields throws at a
                                    // missing index, and no inner handler catches it here. The
                                    // outer catch logs the exception and the whole result becomes
                                    // null.
                                    if (splitRow.Length >= 5)
                                    {
                                        //Bakåtkompatibilitet
                                        scanResultDeliveryPackage.PAC_PackageId = splitRow[4];
                                        scanResultDeliveryPackage.ScanTime = splitRow[6];
                                        // Unlike the TryParse calls elsewhere, bool.Parse throws
                                        // on text other than true or false, which also sends the
                                        // whole parse to the outer catch.
                                        scanResultDeliveryPackage.Departure = bool.Parse(splitRow[7]);
                                        scanResultDeliveryPackage.HubName = splitRow[8];
                                        scanResultDeliveryPackage.Resource = splitRow[9];
                                        scanResultDeliveryPackage.DimensionsString = splitRow[10];
                                        scanResultDeliveryPackage.ScanComment = splitRow[11];
                                    }
                                    scanResultDelivery.Packages.Add(scanResultDeliveryPackage);
                                }
                            }
                            else if (splitRow[0] == "PSC")
                            {
                                // Ids are appended in row order, and duplicates are kept.
                                scanResult.PackageScanIds.Add(Util.IntegerOrZero(splitRow[1]));
                            }
                            else if (splitRow[0] == "FBS")
                            {
                                scanResult.FreightBillScanIds.Add(Util.IntegerOrZero(splitRow[1]));
                            }
                        }
                    }
                }

                return scanResult;
            }
            catch (System.Exception ex)
            {
                Util.LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// Collects the second field of every PSC and FBS row, in row order, into one list. Other
        /// tags are ignored, and no matching rows give an empty list. It does not check the header
        /// type, and any exception reaches the caller.
        /// </summary>
        private static List<int> ParseStringScanPackageOrDelivery(BinaryMessage binaryMessage)
        {
            var rows = Regex.Split(binaryMessage.DataString, "\n|\r");
            List<int> scanIds = new List<int>();

            foreach (var row in rows)
            {
                if (!string.IsNullOrWhiteSpace(row))
                {
                    var splitRow = row.Split('\t');
                    if (splitRow.Length >= 2)
                    {
                        if (splitRow[0] == "PSC" || splitRow[0] == "FBS")
                        {
                            scanIds.Add(Util.IntegerOrZero(splitRow[1]));
                        }
                    }
                }
            }
            return scanIds;
        }
    }
}
