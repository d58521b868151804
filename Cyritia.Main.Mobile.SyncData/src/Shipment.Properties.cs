/*
 * Exposes the stored fields of Shipment, a SyncBase subclass, as properties whose setters report
 * each edit before storing it. A typical setter compares the incoming value with its backing
 * field. Only when they differ does it call RegisterChange with a per-property integer, the new
 * value and the property name, then write the field, then call SetDataChanged(true, name). Because
 * RegisterChange runs before the assignment, anything it reads through the getter still sees the
 * old value. Four setters near the end skip the comparison and report every assignment, and every
 * getter simply returns its backing field.
 */
namespace Cyritia.Main.Mobile.SyncData
{
    public partial class Shipment : SyncBase
    {
        /// <summary>
        /// String != compares text, not references, so assigning an equal string built elsewhere
        /// does nothing. Null and the empty string are different values, so switching between them
        /// is reported. The same holds for every string property below.
        /// </summary>
        public string SHI_GoodsType
        {
            get { return _SHI_GoodsType; }
            // The setter does three things in a fixed order: report the change, store the value,
            // then call SetDataChanged. Every guarded setter in this class repeats this order.
            set
            {
                // The guard means assigning the value the field already holds makes no call to
                // RegisterChange or SetDataChanged, so repeated identical assignments leave no
                // trace.
                if (_SHI_GoodsType != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(33, value, "SHI_GoodsType");
                    // The store comes after RegisterChange, so during that call the field and
                    // getter still return the previous value. If this line moved above it,
                    // anything RegisterChange reads from the property would already see the new
                    // value.
                    _SHI_GoodsType = value;
                    // SetDataChanged receives true at every call in this class, and its name
                    // argument matches the one passed to RegisterChange just before, so both calls
                    // name the same property.
                    SetDataChanged(true, "SHI_GoodsType");
                }
            }
        }

        /// <summary>
        /// No two properties in this class pass the same first argument to RegisterChange. The
        /// numbers do not follow declaration order, though: this one is 34, right after
        /// SHI_GoodsType's 33, while the trailer properties below jump to 110.
        /// </summary>
        public string SHI_SenderReference
        {
            get { return _SHI_SenderReference; }
            set
            {
                // A null reference and a non-null string always compare unequal here, so clearing
                // a reference to null after it held text is reported.
                if (_SHI_SenderReference != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(34, value, "SHI_SenderReference");
                    // By the time this line runs, RegisterChange has already received the new
                    // value, so an exception thrown from it would leave the field unchanged and
                    // skip SetDataChanged.
                    _SHI_SenderReference = value;
                    // The name string is a literal, so it only matches the property because it is
                    // typed identically; renaming the property would not update it.
                    SetDataChanged(true, "SHI_SenderReference");
                }
            }
        }

        /// <summary>
        /// Reference properties use change numbers 33 to 35 and are stored separately, so setting
        /// one never alters another.
        /// </summary>
        public string SHI_ReceiverReference
        {
            get { return _SHI_ReceiverReference; }
            set
            {
                // Comparing "ABC" with "abc" counts as a change, because string equality here is
                // ordinal and case-sensitive.
                if (_SHI_ReceiverReference != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(35, value, "SHI_ReceiverReference");
                    _SHI_ReceiverReference = value;
                    SetDataChanged(true, "SHI_ReceiverReference");
                }
            }
        }

        /// <summary>
        /// The four trailer properties take consecutive change numbers 110 to 113, separate from
        /// the 33 to 59 block used by most of the fields before and after them.
        /// </summary>
        public string SHI_TrailerName
        {
            get { return _SHI_TrailerName; }
            set
            {
                // Setting SHI_TrailerName to the text it already holds makes no calls. Setting it
                // to a different string makes exactly one RegisterChange call and one
                // SetDataChanged call.
                if (_SHI_TrailerName != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(110, value, "SHI_TrailerName");
                    _SHI_TrailerName = value;
                    SetDataChanged(true, "SHI_TrailerName");
                }
            }
        }

        /// <summary>
        /// SHI_TrailerNumber is a string, so no numeric parsing or validation happens. For example,
        /// "007" and "7" are different values and switching between them is reported.
        /// </summary>
        public string SHI_TrailerNumber
        {
            get { return _SHI_TrailerNumber; }
            set
            {
                if (_SHI_TrailerNumber != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(111, value, "SHI_TrailerNumber");
                    _SHI_TrailerNumber = value;
                    SetDataChanged(true, "SHI_TrailerNumber");
                }
            }
        }
        /// <summary>
        /// Number 112 sits between SHI_TrailerNumber's 111 and SHI_TrailerSupplier's 113, keeping
        /// the trailer group contiguous.
        /// </summary>
        public string SHI_TrailerRegNr
        {
            get { return _SHI_TrailerRegNr; }
            set
            {
                if (_SHI_TrailerRegNr != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(112, value, "SHI_TrailerRegNr");
                    _SHI_TrailerRegNr = value;
                    SetDataChanged(true, "SHI_TrailerRegNr");
                }
            }
        }

        /// <summary>
        /// Nothing links SHI_TrailerSupplier to the other trailer fields; each trailer value can be
        /// set, cleared or left null on its own.
        /// </summary>
        public string SHI_TrailerSupplier
        {
            get { return _SHI_TrailerSupplier; }
            set
            {
                if (_SHI_TrailerSupplier != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(113, value, "SHI_TrailerSupplier");
                    _SHI_TrailerSupplier = value;
                    SetDataChanged(true, "SHI_TrailerSupplier");
                }
            }
        }

        /// <summary>
        /// SHI_TRA_Name, DEL_TRA_Name, SHI_TRA_Code and DEL_TRA_Code take numbers 141 to 144 in
        /// that order. The SHI_ and DEL_ variants are separate properties with separate backing
        /// fields.
        /// </summary>
        public string SHI_TRA_Name
        {
            get { return _SHI_TRA_Name; }
            set
            {
                if (_SHI_TRA_Name != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(141, value, "SHI_TRA_Name");
                    _SHI_TRA_Name = value;
                    SetDataChanged(true, "SHI_TRA_Name");
                }
            }
        }

        /// <summary>
        /// Setting DEL_TRA_Name never touches SHI_TRA_Name, even when both are given the same text.
        /// Each one reports its own change.
        /// </summary>
        public string DEL_TRA_Name
        {
            get { return _DEL_TRA_Name; }
            set
            {
                if (_DEL_TRA_Name != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(142, value, "DEL_TRA_Name");
                    _DEL_TRA_Name = value;
                    SetDataChanged(true, "DEL_TRA_Name");
                }
            }
        }

        /// <summary>
        /// The SHI_TRA_Code field is independent of SHI_TRA_Name; changing the code leaves the name
        /// as it was.
        /// </summary>
        public string SHI_TRA_Code
        {
            get { return _SHI_TRA_Code; }
            set
            {
                if (_SHI_TRA_Code != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(143, value, "SHI_TRA_Code");
                    _SHI_TRA_Code = value;
                    SetDataChanged(true, "SHI_TRA_Code");
                }
            }
        }

        /// <summary>
        /// With 144, DEL_TRA_Code is the last of the four TRA properties.
        /// </summary>
        public string DEL_TRA_Code
        {
            get { return _DEL_TRA_Code; }
            set
            {
                if (_DEL_TRA_Code != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(144, value, "DEL_TRA_Code");
                    _DEL_TRA_Code = value;
                    SetDataChanged(true, "DEL_TRA_Code");
                }
            }
        }

        /// <summary>
        /// Decimal != compares numeric value and ignores scale. Changing 5.0m to 5.00m counts as no
        /// change and nothing is reported, while 5.0m to 5.01m is reported with 5.01m.
        /// </summary>
        public decimal SHI_TimeMinutes
        {
            get { return _SHI_TimeMinutes; }
            set
            {
                // Because the comparison ignores scale, the stored decimal keeps whatever scale it
                // was first given until a numerically different value arrives.
                if (_SHI_TimeMinutes != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(36, value, "SHI_TimeMinutes");
                    _SHI_TimeMinutes = value;
                    SetDataChanged(true, "SHI_TimeMinutes");
                }
            }
        }

        /// <summary>
        /// SHI_DistanceKM is a separate stored field. The setter does not derive it from the
        /// odometer values below, and setting those does not update it.
        /// </summary>
        public decimal SHI_DistanceKM
        {
            get { return _SHI_DistanceKM; }
            set
            {
                if (_SHI_DistanceKM != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(37, value, "SHI_DistanceKM");
                    _SHI_DistanceKM = value;
                    SetDataChanged(true, "SHI_DistanceKM");
                }
            }
        }

        /// <summary>
        /// SHI_OdometerStart and SHI_OdometerEnd are stored independently, and neither setter reads
        /// the other. Nothing here keeps the end value at or above the start value.
        /// </summary>
        public decimal SHI_OdometerStart
        {
            get { return _SHI_OdometerStart; }
            set
            {
                if (_SHI_OdometerStart != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(38, value, "SHI_OdometerStart");
                    _SHI_OdometerStart = value;
                    SetDataChanged(true, "SHI_OdometerStart");
                }
            }
        }

        /// <summary>
        /// Setting SHI_OdometerEnd below SHI_OdometerStart is accepted and reported like any other
        /// change.
        /// </summary>
        public decimal SHI_OdometerEnd
        {
            get { return _SHI_OdometerEnd; }
            set
            {
                if (_SHI_OdometerEnd != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(39, value, "SHI_OdometerEnd");
                    _SHI_OdometerEnd = value;
                    SetDataChanged(true, "SHI_OdometerEnd");
                }
            }
        }

        /// <summary>
        /// Nullable decimals use lifted comparison. Null to null is no change, null to 0m and 0m to
        /// null are both changes, and two non-null values compare by numeric value. For example,
        /// assigning 0m while the field holds null reports a change with value 0.
        /// </summary>
        public decimal? SHI_Volume
        {
            get { return _SHI_Volume; }
            set
            {
                // When both sides are null the guard is false and nothing happens, so repeatedly
                // clearing an already empty SHI_Volume makes no calls.
                if (_SHI_Volume != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(40, value, "SHI_Volume");
                    // Because the guard passed, a null reaching RegisterChange here always
                    // replaces a non-null value.
                    _SHI_Volume = value;
                    SetDataChanged(true, "SHI_Volume");
                }
            }
        }

        /// <summary>
        /// SHI_Area follows the same nullable rules as SHI_Volume, with change number 41.
        /// </summary>
        public decimal? SHI_Area
        {
            get { return _SHI_Area; }
            set
            {
                if (_SHI_Area != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(41, value, "SHI_Area");
                    _SHI_Area = value;
                    SetDataChanged(true, "SHI_Area");
                }
            }
        }

        /// <summary>
        /// SHI_LoadMeter (42) is stored as given; no rounding or range check is applied.
        /// </summary>
        public decimal? SHI_LoadMeter
        {
            get { return _SHI_LoadMeter; }
            set
            {
                if (_SHI_LoadMeter != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(42, value, "SHI_LoadMeter");
                    _SHI_LoadMeter = value;
                    SetDataChanged(true, "SHI_LoadMeter");
                }
            }
        }

        /// <summary>
        /// SHI_Weight is nullable, so null and 0m are distinct states. Moving between them is
        /// reported each time.
        /// </summary>
        public decimal? SHI_Weight
        {
            get { return _SHI_Weight; }
            set
            {
                if (_SHI_Weight != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(43, value, "SHI_Weight");
                    _SHI_Weight = value;
                    SetDataChanged(true, "SHI_Weight");
                }
            }
        }

        /// <summary>
        /// SHI_CalculatedVolume, SHI_CalculatedArea, SHI_CalculatedLoadMeter and
        /// SHI_CalculatedWeight (87 to 90) are separate from their non-calculated counterparts.
        /// Setting one of a pair never updates the other.
        /// </summary>
        public decimal? SHI_CalculatedVolume
        {
            get { return _SHI_CalculatedVolume; }
            set
            {
                // Values are stored exactly as assigned; this setter does not compute anything
                // from the volume or dimension fields.
                if (_SHI_CalculatedVolume != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(87, value, "SHI_CalculatedVolume");
                    _SHI_CalculatedVolume = value;
                    SetDataChanged(true, "SHI_CalculatedVolume");
                }
            }
        }

        /// <summary>
        /// SHI_CalculatedArea is independent of SHI_Area; both can differ or both can be null.
        /// </summary>
        public decimal? SHI_CalculatedArea
        {
            get { return _SHI_CalculatedArea; }
            set
            {
                if (_SHI_CalculatedArea != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(88, value, "SHI_CalculatedArea");
                    _SHI_CalculatedArea = value;
                    SetDataChanged(true, "SHI_CalculatedArea");
                }
            }
        }

        /// <summary>
        /// SHI_CalculatedLoadMeter, change number 89, follows the same nullable comparison as the
        /// other calculated measures.
        /// </summary>
        public decimal? SHI_CalculatedLoadMeter
        {
            get { return _SHI_CalculatedLoadMeter; }
            set
            {
                if (_SHI_CalculatedLoadMeter != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(89, value, "SHI_CalculatedLoadMeter");
                    _SHI_CalculatedLoadMeter = value;
                    SetDataChanged(true, "SHI_CalculatedLoadMeter");
                }
            }
        }

        /// <summary>
        /// SHI_CalculatedWeight closes the 87 to 90 block of calculated measures.
        /// </summary>
        public decimal? SHI_CalculatedWeight
        {
            get { return _SHI_CalculatedWeight; }
            set
            {
                if (_SHI_CalculatedWeight != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(90, value, "SHI_CalculatedWeight");
                    _SHI_CalculatedWeight = value;
                    SetDataChanged(true, "SHI_CalculatedWeight");
                }
            }
        }

        /// <summary>
        /// The five SHI_ExtraDimension properties use numbers 44 to 48, and the matching
        /// SHI_CalculatedExtraDimension properties use 91 to 95. Each index pairs with its
        /// counterpart by name only.
        /// </summary>
        public decimal? SHI_ExtraDimension1
        {
            get { return _SHI_ExtraDimension1; }
            set
            {
                if (_SHI_ExtraDimension1 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(44, value, "SHI_ExtraDimension1");
                    _SHI_ExtraDimension1 = value;
                    SetDataChanged(true, "SHI_ExtraDimension1");
                }
            }
        }

        /// <summary>
        /// SHI_ExtraDimension2 behaves the same as SHI_ExtraDimension1: nullable, compared by
        /// value, reported with its own number.
        /// </summary>
        public decimal? SHI_ExtraDimension2
        {
            get { return _SHI_ExtraDimension2; }
            set
            {
                if (_SHI_ExtraDimension2 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(45, value, "SHI_ExtraDimension2");
                    _SHI_ExtraDimension2 = value;
                    SetDataChanged(true, "SHI_ExtraDimension2");
                }
            }
        }

        public decimal? SHI_ExtraDimension3
        {
            get { return _SHI_ExtraDimension3; }
            set
            {
                if (_SHI_ExtraDimension3 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(46, value, "SHI_ExtraDimension3");
                    _SHI_ExtraDimension3 = value;
                    SetDataChanged(true, "SHI_ExtraDimension3");
                }
            }
        }

        /// <summary>
        /// The extra dimension slots are interchangeable in code; nothing here gives slot 4 a
        /// different rule from slot 1.
        /// </summary>
        public decimal? SHI_ExtraDimension4
        {
            get { return _SHI_ExtraDimension4; }
            set
            {
                if (_SHI_ExtraDimension4 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(47, value, "SHI_ExtraDimension4");
                    _SHI_ExtraDimension4 = value;
                    SetDataChanged(true, "SHI_ExtraDimension4");
                }
            }
        }

        public decimal? SHI_ExtraDimension5
        {
            get { return _SHI_ExtraDimension5; }
            set
            {
                if (_SHI_ExtraDimension5 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(48, value, "SHI_ExtraDimension5");
                    _SHI_ExtraDimension5 = value;
                    SetDataChanged(true, "SHI_ExtraDimension5");
                }
            }
        }

        /// <summary>
        /// The calculated extra dimensions are set independently of SHI_ExtraDimension1 to 5;
        /// assigning one never changes the other.
        /// </summary>
        public decimal? SHI_CalculatedExtraDimension1
        {
            get { return _SHI_CalculatedExtraDimension1; }
            set
            {
                if (_SHI_CalculatedExtraDimension1 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(91, value, "SHI_CalculatedExtraDimension1");
                    _SHI_CalculatedExtraDimension1 = value;
                    SetDataChanged(true, "SHI_CalculatedExtraDimension1");
                }
            }
        }

        public decimal? SHI_CalculatedExtraDimension2
        {
            get { return _SHI_CalculatedExtraDimension2; }
            set
            {
                if (_SHI_CalculatedExtraDimension2 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(92, value, "SHI_CalculatedExtraDimension2");
                    _SHI_CalculatedExtraDimension2 = value;
                    SetDataChanged(true, "SHI_CalculatedExtraDimension2");
                }
            }
        }

        /// <summary>
        /// Number 93 corresponds to slot 3, just as 46 does for the non-calculated
        /// SHI_ExtraDimension3.
        /// </summary>
        public decimal? SHI_CalculatedExtraDimension3
        {
            get { return _SHI_CalculatedExtraDimension3; }
            set
            {
                if (_SHI_CalculatedExtraDimension3 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(93, value, "SHI_CalculatedExtraDimension3");
                    _SHI_CalculatedExtraDimension3 = value;
                    SetDataChanged(true, "SHI_CalculatedExtraDimension3");
                }
            }
        }

        public decimal? SHI_CalculatedExtraDimension4
        {
            get { return _SHI_CalculatedExtraDimension4; }
            set
            {
                if (_SHI_CalculatedExtraDimension4 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(94, value, "SHI_CalculatedExtraDimension4");
                    _SHI_CalculatedExtraDimension4 = value;
                    SetDataChanged(true, "SHI_CalculatedExtraDimension4");
                }
            }
        }

        /// <summary>
        /// SHI_CalculatedExtraDimension5 uses 95, the last number in the calculated block before
        /// SHI_CalculatedPackages at 96.
        /// </summary>
        public decimal? SHI_CalculatedExtraDimension5
        {
            get { return _SHI_CalculatedExtraDimension5; }
            set
            {
                if (_SHI_CalculatedExtraDimension5 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(95, value, "SHI_CalculatedExtraDimension5");
                    _SHI_CalculatedExtraDimension5 = value;
                    SetDataChanged(true, "SHI_CalculatedExtraDimension5");
                }
            }
        }

        /// <summary>
        /// SHI_FuelUsageStart and SHI_FuelUsageEnd are plain decimals, so unlike the measures above
        /// they cannot be set to null. They are stored independently with no check on their order.
        /// </summary>
        public decimal SHI_FuelUsageStart
        {
            get { return _SHI_FuelUsageStart; }
            set
            {
                if (_SHI_FuelUsageStart != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(49, value, "SHI_FuelUsageStart");
                    _SHI_FuelUsageStart = value;
                    SetDataChanged(true, "SHI_FuelUsageStart");
                }
            }
        }

        /// <summary>
        /// SHI_FuelUsageEnd uses 50, immediately after SHI_FuelUsageStart's 49.
        /// </summary>
        public decimal SHI_FuelUsageEnd
        {
            get { return _SHI_FuelUsageEnd; }
            set
            {
                if (_SHI_FuelUsageEnd != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(50, value, "SHI_FuelUsageEnd");
                    _SHI_FuelUsageEnd = value;
                    SetDataChanged(true, "SHI_FuelUsageEnd");
                }
            }
        }

        /// <summary>
        /// Int comparison is exact, so any different count, including a negative one, is stored and
        /// reported. SHI_Packages (51) and SHI_CalculatedPackages (96) are kept separately.
        /// </summary>
        public int SHI_Packages
        {
            get { return _SHI_Packages; }
            set
            {
                if (_SHI_Packages != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(51, value, "SHI_Packages");
                    _SHI_Packages = value;
                    SetDataChanged(true, "SHI_Packages");
                }
            }
        }

        /// <summary>
        /// Assigning SHI_CalculatedPackages never changes SHI_Packages, and the reverse is also
        /// true.
        /// </summary>
        public int SHI_CalculatedPackages
        {
            get { return _SHI_CalculatedPackages; }
            set
            {
                if (_SHI_CalculatedPackages != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(96, value, "SHI_CalculatedPackages");
                    _SHI_CalculatedPackages = value;
                    SetDataChanged(true, "SHI_CalculatedPackages");
                }
            }
        }

        /// <summary>
        /// SHI_Order is an int compared exactly. Reassigning the same position makes no calls, and
        /// the setter does not adjust the SHI_Order of any other shipment.
        /// </summary>
        public int SHI_Order
        {
            get { return _SHI_Order; }
            set
            {
                if (_SHI_Order != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(68, value, "SHI_Order");
                    _SHI_Order = value;
                    SetDataChanged(true, "SHI_Order");
                }
            }
        }

        /// <summary>
        /// SHI_ExtraId1 to SHI_ExtraId5 use consecutive numbers 75 to 79 and hold arbitrary
        /// strings, including null.
        /// </summary>
        public string SHI_ExtraId1
        {
            get { return _SHI_ExtraId1; }
            set
            {
                if (_SHI_ExtraId1 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(75, value, "SHI_ExtraId1");
                    _SHI_ExtraId1 = value;
                    SetDataChanged(true, "SHI_ExtraId1");
                }
            }
        }

        public string SHI_ExtraId2
        {
            get { return _SHI_ExtraId2; }
            set
            {
                if (_SHI_ExtraId2 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(76, value, "SHI_ExtraId2");
                    _SHI_ExtraId2 = value;
                    SetDataChanged(true, "SHI_ExtraId2");
                }
            }
        }

        /// <summary>
        /// SHI_ExtraId3 is independent of the other extra ids; duplicates across slots are allowed.
        /// </summary>
        public string SHI_ExtraId3
        {
            get { return _SHI_ExtraId3; }
            set
            {
                if (_SHI_ExtraId3 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(77, value, "SHI_ExtraId3");
                    _SHI_ExtraId3 = value;
                    SetDataChanged(true, "SHI_ExtraId3");
                }
            }
        }

        public string SHI_ExtraId4
        {
            get { return _SHI_ExtraId4; }
            set
            {
                if (_SHI_ExtraId4 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(78, value, "SHI_ExtraId4");
                    _SHI_ExtraId4 = value;
                    SetDataChanged(true, "SHI_ExtraId4");
                }
            }
        }

        /// <summary>
        /// SHI_ExtraId5 uses 79 and is followed in the numbering by SHI_IsConsignment at 80.
        /// </summary>
        public string SHI_ExtraId5
        {
            get { return _SHI_ExtraId5; }
            set
            {
                if (_SHI_ExtraId5 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(79, value, "SHI_ExtraId5");
                    _SHI_ExtraId5 = value;
                    SetDataChanged(true, "SHI_ExtraId5");
                }
            }
        }
        /// <summary>
        /// The message properties are free text; no trimming or length limit is applied, so
        /// trailing spaces alone make a value differ.
        /// </summary>
        public string SHI_ExternalMessage
        {
            get { return _SHI_ExternalMessage; }
            set
            {
                if (_SHI_ExternalMessage != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(52, value, "SHI_ExternalMessage");
                    _SHI_ExternalMessage = value;
                    SetDataChanged(true, "SHI_ExternalMessage");
                }
            }
        }
        /// <summary>
        /// SHI_Message (53) and SHI_MessageExtra (69) are separate fields. Setting one leaves the
        /// other untouched.
        /// </summary>
        public string SHI_Message
        {
            get { return _SHI_Message; }
            set
            {
                if (_SHI_Message != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(53, value, "SHI_Message");
                    _SHI_Message = value;
                    SetDataChanged(true, "SHI_Message");
                }
            }
        }

        /// <summary>
        /// SHI_MessageExtra's number 69 sits between SHI_Order's 68 and SHI_OrderPrice's 70, not
        /// next to SHI_Message's 53.
        /// </summary>
        public string SHI_MessageExtra
        {
            get { return _SHI_MessageExtra; }
            set
            {
                if (_SHI_MessageExtra != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(69, value, "SHI_MessageExtra");
                    _SHI_MessageExtra = value;
                    SetDataChanged(true, "SHI_MessageExtra");
                }
            }
        }
        /// <summary>
        /// SHI_SenderInstruction follows the usual string rules, with change number 54.
        /// </summary>
        public string SHI_SenderInstruction
        {
            get { return _SHI_SenderInstruction; }
            set
            {
                if (_SHI_SenderInstruction != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(54, value, "SHI_SenderInstruction");
                    _SHI_SenderInstruction = value;
                    SetDataChanged(true, "SHI_SenderInstruction");
                }
            }
        }
        /// <summary>
        /// SHI_DriverMessage, number 55, is stored independently of the other message fields.
        /// </summary>
        public string SHI_DriverMessage
        {
            get { return _SHI_DriverMessage; }
            set
            {
                if (_SHI_DriverMessage != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(55, value, "SHI_DriverMessage");
                    _SHI_DriverMessage = value;
                    SetDataChanged(true, "SHI_DriverMessage");
                }
            }
        }

        /// <summary>
        /// SHI_ExternalId, SHI_ConsignmentExternalId and SHI_DEL_ExternalId are three independent
        /// strings; setting one never copies into another.
        /// </summary>
        public string SHI_ExternalId
        {
            get { return _SHI_ExternalId; }
            set
            {
                if (_SHI_ExternalId != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(56, value, "SHI_ExternalId");
                    _SHI_ExternalId = value;
                    SetDataChanged(true, "SHI_ExternalId");
                }
            }
        }

        public string SHI_ConsignmentExternalId
        {
            get { return _SHI_ConsignmentExternalId; }
            set
            {
                if (_SHI_ConsignmentExternalId != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(57, value, "SHI_ConsignmentExternalId");
                    _SHI_ConsignmentExternalId = value;
                    SetDataChanged(true, "SHI_ConsignmentExternalId");
                }
            }
        }

        public string SHI_DEL_ExternalId
        {
            // Reading through this. returns the same field as the unqualified getters elsewhere.
            get { return this._SHI_DEL_ExternalId; }
            set
            {
                if (_SHI_DEL_ExternalId != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(103, value, "SHI_DEL_ExternalId");
                    _SHI_DEL_ExternalId = value;
                    SetDataChanged(true, "SHI_DEL_ExternalId");
                }
            }
        }

        /// <summary>
        /// SHI_TimeFailureComment takes any string or null and uses change number 106.
        /// </summary>
        public string SHI_TimeFailureComment
        {
            get { return this._SHI_TimeFailureComment; }
            set
            {
                if (_SHI_TimeFailureComment != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(106, value, "SHI_TimeFailureComment");
                    _SHI_TimeFailureComment = value;
                    SetDataChanged(true, "SHI_TimeFailureComment");
                }
            }
        }

        /// <summary>
        /// SHI_ShipmentId has no write-once rule here. It can be changed after being set, and each
        /// change is reported like any other field.
        /// </summary>
        public string SHI_ShipmentId
        {
            get { return _SHI_ShipmentId; }
            set
            {
                if (_SHI_ShipmentId != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(58, value, "SHI_ShipmentId");
                    _SHI_ShipmentId = value;
                    SetDataChanged(true, "SHI_ShipmentId");
                }
            }
        }

        /// <summary>
        /// SHI_DEL_Id is stored as a string, so "12" and "012" count as different values.
        /// </summary>
        public string SHI_DEL_Id
        {
            get { return _SHI_DEL_Id; }
            set
            {
                if (_SHI_DEL_Id != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(59, value, "SHI_DEL_Id");
                    _SHI_DEL_Id = value;
                    SetDataChanged(true, "SHI_DEL_Id");
                }
            }
        }

        /// <summary>
        /// SHI_OrderGuid is stored as a plain string with no format check. "ABC" and "abc" count as
        /// different because the comparison is case-sensitive.
        /// </summary>
        public string SHI_OrderGuid
        {
            get { return _SHI_OrderGuid; }
            set
            {
                if (_SHI_OrderGuid != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(74, value, "SHI_OrderGuid");
                    _SHI_OrderGuid = value;
                    SetDataChanged(true, "SHI_OrderGuid");
                }
            }
        }

        /// <summary>
        /// SHI_OrderPrice is a string, so "10" and "10.0" count as a change, unlike the decimal
        /// properties where equal numbers are ignored.
        /// </summary>
        public string SHI_OrderPrice
        {
            get { return _SHI_OrderPrice; }
            set
            {
                if (_SHI_OrderPrice != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(70, value, "SHI_OrderPrice");
                    _SHI_OrderPrice = value;
                    SetDataChanged(true, "SHI_OrderPrice");
                }
            }
        }

        /// <summary>
        /// SHI_OrderReceiver, number 71, belongs to the 70 to 74 block together with SHI_OrderPrice
        /// and SHI_OrderGuid.
        /// </summary>
        public string SHI_OrderReceiver
        {
            get { return _SHI_OrderReceiver; }
            set
            {
                if (_SHI_OrderReceiver != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(71, value, "SHI_OrderReceiver");
                    _SHI_OrderReceiver = value;
                    SetDataChanged(true, "SHI_OrderReceiver");
                }
            }
        }
        /// <summary>
        /// SHI_DeliveryOptions (72) and SHI_DeliveryOptionNames (122) are separate fields. Setting
        /// one does not rebuild or clear the other.
        /// </summary>
        public string SHI_DeliveryOptions
        {
            get { return _SHI_DeliveryOptions; }
            set
            {
                if (_SHI_DeliveryOptions != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(72, value, "SHI_DeliveryOptions");
                    _SHI_DeliveryOptions = value;
                    SetDataChanged(true, "SHI_DeliveryOptions");
                }
            }
        }

        public string SHI_DeliveryOptionNames
        {
            get { return _SHI_DeliveryOptionNames; }
            set
            {
                if (_SHI_DeliveryOptionNames != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(122, value, "SHI_DeliveryOptionNames");
                    _SHI_DeliveryOptionNames = value;
                    SetDataChanged(true, "SHI_DeliveryOptionNames");
                }
            }
        }

        /// <summary>
        /// SHI_CustomerPhone1 (73) and SHI_CustomerPhone2 (123) are independent strings with no
        /// format check, and both may hold the same number.
        /// </summary>
        public string SHI_CustomerPhone1
        {
            get { return _SHI_CustomerPhone1; }
            set
            {
                if (_SHI_CustomerPhone1 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(73, value, "SHI_CustomerPhone1");
                    _SHI_CustomerPhone1 = value;
                    SetDataChanged(true, "SHI_CustomerPhone1");
                }
            }
        }

        public string SHI_CustomerPhone2
        {
            get { return _SHI_CustomerPhone2; }
            set
            {
                if (_SHI_CustomerPhone2 != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(123, value, "SHI_CustomerPhone2");
                    _SHI_CustomerPhone2 = value;
                    SetDataChanged(true, "SHI_CustomerPhone2");
                }
            }
        }

        /// <summary>
        /// SHI_CustomerNumber is text compared ordinally; leading zeros and spaces are significant.
        /// </summary>
        public string SHI_CustomerNumber
        {
            get { return _SHI_CustomerNumber; }
            set
            {
                if (_SHI_CustomerNumber != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(104, value, "SHI_CustomerNumber");
                    _SHI_CustomerNumber = value;
                    SetDataChanged(true, "SHI_CustomerNumber");
                }
            }
        }

        /// <summary>
        /// The backing field is named _SHI_RouteName, which differs from the property name. Because
        /// of nameof, RegisterChange and SetDataChanged receive "SHI_ROU_Name", the property's
        /// name, not the field's.
        /// </summary>
        public string SHI_ROU_Name
        {

            get => _SHI_RouteName;
            set
            {
                if (_SHI_RouteName != value)
                {
                    // nameof stays correct if the property is renamed, which the string literals
                    // used by most other setters do not.
                    RegisterChange(99, value, nameof(SHI_ROU_Name));
                    _SHI_RouteName = value;
                    SetDataChanged(true, nameof(SHI_ROU_Name));
                }
            }
        }

        /// <summary>
        /// For bools the guard only passes on a real flip, false to true or true to false, so
        /// setting a flag to its current state makes no calls.
        /// </summary>
        public bool SHI_RequireAddressUpdate
        {
            get { return _SHI_RequireAddressUpdate; }
            set
            {
                if (_SHI_RequireAddressUpdate != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(86, value, "SHI_RequireAddressUpdate");
                    _SHI_RequireAddressUpdate = value;
                    SetDataChanged(true, "SHI_RequireAddressUpdate");
                }
            }
        }

        /// <summary>
        /// No setter in this class reads _SHI_Locked, so setting it to true does not stop the other
        /// properties from being changed.
        /// </summary>
        public bool SHI_Locked
        {
            get { return _SHI_Locked; }
            set
            {
                if (_SHI_Locked != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(60, value, "SHI_Locked");
                    _SHI_Locked = value;
                    SetDataChanged(true, "SHI_Locked");
                }
            }
        }

        /// <summary>
        /// SHI_IsConsignment does not affect SHI_ConsignmentExternalId; each can be set without the
        /// other.
        /// </summary>
        public bool SHI_IsConsignment
        {
            get { return _SHI_IsConsignment; }
            set
            {
                if (_SHI_IsConsignment != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(80, value, "SHI_IsConsignment");
                    _SHI_IsConsignment = value;
                    SetDataChanged(true, "SHI_IsConsignment");
                }
            }
        }

        /// <summary>
        /// The Pod mandatory flags (61 to 63, 117, 121) are independent bools. Nothing here
        /// requires or forbids any combination of them.
        /// </summary>
        public bool SHI_PodNameMandatory
        {
            get { return _SHI_PodNameMandatory; }
            set
            {
                if (_SHI_PodNameMandatory != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(61, value, "SHI_PodNameMandatory");
                    _SHI_PodNameMandatory = value;
                    SetDataChanged(true, "SHI_PodNameMandatory");
                }
            }
        }

        public bool SHI_PodSignatureMandatory
        {
            get { return _SHI_PodSignatureMandatory; }
            set
            {
                if (_SHI_PodSignatureMandatory != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(62, value, "SHI_PodSignatureMandatory");
                    _SHI_PodSignatureMandatory = value;
                    SetDataChanged(true, "SHI_PodSignatureMandatory");
                }
            }
        }

        public bool SHI_PodPictureMandatory
        {
            get { return _SHI_PodPictureMandatory; }
            set
            {
                if (_SHI_PodPictureMandatory != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(117, value, "SHI_PodPictureMandatory");
                    _SHI_PodPictureMandatory = value;
                    SetDataChanged(true, "SHI_PodPictureMandatory");
                }
            }
        }

        /// <summary>
        /// SHI_AllowDeliveryNotHome uses 118 and, like the Pod flags, is not checked against any
        /// other property here.
        /// </summary>
        public bool SHI_AllowDeliveryNotHome
        {
            get { return _SHI_AllowDeliveryNotHome; }
            set
            {
                if (_SHI_AllowDeliveryNotHome != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(118, value, "SHI_AllowDeliveryNotHome");
                    _SHI_AllowDeliveryNotHome = value;
                    SetDataChanged(true, "SHI_AllowDeliveryNotHome");
                }
            }
        }

        public bool SHI_PodRemarkMandatory
        {
            get { return _SHI_PodRemarkMandatory; }
            set
            {
                if (_SHI_PodRemarkMandatory != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(63, value, "SHI_PodRemarkMandatory");
                    _SHI_PodRemarkMandatory = value;
                    SetDataChanged(true, "SHI_PodRemarkMandatory");
                }
            }
        }

        public bool SHI_PodCommentMandatory
        {
            get { return _SHI_PodCommentMandatory; }
            set
            {
                if (_SHI_PodCommentMandatory != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(121, value, "SHI_PodCommentMandatory");
                    _SHI_PodCommentMandatory = value;
                    SetDataChanged(true, "SHI_PodCommentMandatory");
                }
            }
        }

        /// <summary>
        /// This setter follows the guarded pattern without the template comments, using change
        /// number 138.
        /// </summary>
        public bool SHI_PodLockMainPodType
        {
            get { return _SHI_PodLockMainPodType; }
            set
            {
                if (_SHI_PodLockMainPodType != value)
                {
                    RegisterChange(138, value, "SHI_PodLockMainPodType");
                    _SHI_PodLockMainPodType = value;
                    SetDataChanged(true, "SHI_PodLockMainPodType");
                }
            }
        }

        /// <summary>
        /// This setter has no equality check, so assigning the value the field already holds still
        /// calls RegisterChange and SetDataChanged. For example, setting 3 twice makes two
        /// RegisterChange calls with 3.
        /// </summary>
        public int SHI_CustomerDefaultPOT
        {
            get { return _SHI_CustomerDefaultPOT; }
            set
            {
                // Without a guard, RegisterChange can receive a value equal to the current field,
                // so code it reaches cannot assume old and new differ.
                RegisterChange(101, value, "SHI_CustomerDefaultPOT");
                _SHI_CustomerDefaultPOT = value;
                SetDataChanged(true, "SHI_CustomerDefaultPOT");
            }
        }

        /// <summary>
        /// This setter is also unguarded, so setting false on a field that is already false still
        /// reports change 107.
        /// </summary>
        public bool SHI_CustomerForceDelayReasonOnDelay
        {
            get { return _SHI_CustomerForceDelayReasonOnDelay; }
            set
            {
                RegisterChange(107, value, "SHI_CustomerForceDelayReasonOnDelay");
                _SHI_CustomerForceDelayReasonOnDelay = value;
                SetDataChanged(true, "SHI_CustomerForceDelayReasonOnDelay");
            }
        }

        /// <summary>
        /// Like the two setters above, this one reports on every assignment, whatever the current
        /// value.
        /// </summary>
        public bool SHI_CustomerForceDamageOnDelay
        {
            get { return _SHI_CustomerForceDamageOnDelay; }
            set
            {
                RegisterChange(108, value, "SHI_CustomerForceDamageOnDelay");
                _SHI_CustomerForceDamageOnDelay = value;
                SetDataChanged(true, "SHI_CustomerForceDamageOnDelay");
            }
        }

        /// <summary>
        /// This is the fourth unguarded setter; each assignment reports change 145 and calls
        /// SetDataChanged.
        /// </summary>
        public bool SHI_BlockDeliveryScanningWrongShipment
        {
            get { return _SHI_BlockDeliveryScanningWrongShipment; }
            set
            {
                RegisterChange(145, value, "SHI_BlockDeliveryScanningWrongShipment");
                _SHI_BlockDeliveryScanningWrongShipment = value;
                SetDataChanged(true, "SHI_BlockDeliveryScanningWrongShipment");
            }
        }

        /// <summary>
        /// The guard is back here, with an expression-bodied getter and nameof for the reported
        /// name.
        /// </summary>
        public bool SHI_WarnIfEarlyPickup
        {
            get => _SHI_WarnIfEarlyPickup;
            set
            {
                if (_SHI_WarnIfEarlyPickup != value)
                {
                    RegisterChange(152, value, nameof(SHI_WarnIfEarlyPickup));
                    _SHI_WarnIfEarlyPickup = value;
                    SetDataChanged(true, nameof(SHI_WarnIfEarlyPickup));
                }
            }
        }

        /// <summary>
        /// DEL_CNT_Id uses 154, the highest change number in this class. It keeps the template
        /// comments but passes the name with nameof.
        /// </summary>
        public int DEL_CNT_Id
        {
            get { return _DEL_CNT_Id; }
            set
            {
                if (_DEL_CNT_Id != value)
                {
                    //Handle input
                    //Value changed -> save changes -> DataChanged
                    RegisterChange(154, value, nameof(DEL_CNT_Id));
                    // As with every guarded setter, the store happens after RegisterChange(154),
                    // so the old id is still readable during that call.
                    _DEL_CNT_Id = value;
                    // nameof(DEL_CNT_Id) produces the same string a literal would, but follows the
                    // property if it is renamed.
                    SetDataChanged(true, nameof(DEL_CNT_Id));
                }
            }
        }
    }
}
