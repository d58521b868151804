/*
 * Holds one shipment address and moves it through two sync formats. One is a text format with
 * one-letter field codes (Serialize/Deserialize); the other is a binary format keyed by
 * PropertyNumbers (SerializeV2/DeserializeV2). Most setters call RegisterChange and then
 * SetDataChanged when the value differs, so local edits are tracked, while the text Deserialize
 * writes backing fields directly and skips that tracking. The address owns a list of
 * ShipmentConsignmentAddress children: SerializeV2 writes them inside its own table block, and
 * binary reading finds or builds a child by key before attaching a new one. Equality and hashing
 * use the pair XXX_Id and OFF_Id, while SameAddress compares postal content.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Cyritia.Main.Mobile.SyncData
{
  public class Address : SyncBase, IShipmentParent
  {
    /// <summary>
    /// The numeric values are what travel on the wire: Serialize writes (int)Type under code "Q"
    /// and SerializeV2 writes it under property 21, so To always goes out as 2.
    /// </summary>
    public enum AdressType
    {
      Undetermined = 0
      ,From = 1
      ,To = 2
    }

    /// <summary>
    /// Each number keys one property in RegisterChange, in SerializeV2Data and in the DeserializeV2
    /// switch, so a number has to mean the same property on both sides; renumbering an entry
    /// changes which property an existing binary stream decodes into.
    /// </summary>
    public enum PropertyNumbers
    {
      ADR_HUB_Id = 1,
      ADR_AddrLine1 = 2,
      ADR_AddrLine2 = 3,
      ADR_AddrLine3 = 4,
      ADR_Company = 5,
      ADR_Street = 6,
      ADR_StreetNo = 7,
      ADR_ZipCode = 8,
      ADR_City = 9,
      ADR_State = 10,
      ADR_EntreCode = 11,
      ADR_Phone = 12,
      ADR_Fax = 13,
      ADR_Zone = 14,
      ADR_EmailAddress = 15,
      ADR_DriverMessage = 16,
      ADR_Info = 17,
      ADR_Longitude = 18,
      ADR_Latitude = 19,
      ADR_ExternalId = 20,
      Type = 21,
      ADR_Country = 22,
      ADR_COU_Id = 23,
      ADR_HUB_Name = 24,
      ADR_HUB_Text = 25,
      ADR_FromFerryAdjacent = 26,
      ADR_ToFerryAdjacent = 27,
      ADR_Order = 28,
      ADR_APA_Id = 29
    }

    protected int _ADR_HUB_Id;
    /// <summary>
    /// ADR_ACD_OFF_Id, ADR_ACD_Id and ADR_ManualEditPosition have no PropertyNumbers entry, and
    /// their setters only call SetDataChanged, so neither serializer writes them.
    /// </summary>
    protected int _ADR_ACD_OFF_Id;
    protected int _ADR_ACD_Id;
    protected int _ADR_COU_Id;
    protected int _ADR_Order;
    protected int _ADR_APA_Id;
    protected String _ADR_AddrLine1 = "";
    protected String _ADR_AddrLine2 = "";
    protected String _ADR_AddrLine3 = "";
    protected String _ADR_Company = "";
    protected String _ADR_Street = "";
    protected String _ADR_StreetNo = "";
    protected String _ADR_ZipCode = "";
    protected String _ADR_City = "";
    protected String _ADR_State = "";
    protected String _ADR_EntreCode = "";
    protected String _ADR_Phone = "";
    protected String _ADR_Fax = "";
    protected String _ADR_Zone = "";
    protected String _ADR_EmailAddress = "";
    protected String _ADR_DriverMessage = "";
    protected String _ADR_Info = "";
    protected decimal _ADR_Longitude;
    protected decimal _ADR_Latitude;
    protected String _ADR_ExternalId = "";
    protected bool _ADR_FromFerryAdjacent;
    protected bool _ADR_ToFerryAdjacent;
    protected bool _ADR_ManualEditPosition;
    protected AdressType _type;
    protected String _ADR_Country = "";
    protected String _ADR_HUB_Name = "";
    protected string _ADR_HUB_Text = "";
    /// <summary>
    /// Child consignment addresses, created with this address as parent; SerializeV2 and both
    /// child-deserialization hooks read and extend this same list.
    /// </summary>
    protected ObjectListWithParent<ShipmentConsignmentAddress, Address> _consignmentAddress;

    public Address()
    {
      // The list is built in the constructor rather than at the field, because it needs this as
      // its parent reference.
      _consignmentAddress = new ObjectListWithParent<ShipmentConsignmentAddress, Address>(this);
    }

    public override Tables Table { get { return Tables.Address; } }

    public Shipment Shipment
    {
      get; set;
    }

    public int ADR_Id
    {
      // The address id is the shared XXX_Id from the base class, so setting ADR_Id also changes
      // what ==, Equals and GetHashCode compare.
      get { return this.XXX_Id; }
      set { this.XXX_Id = value; }
    }

    public int ADR_HUB_Id
    {
      get { return this._ADR_HUB_Id; }
      set
      {
        // The inequality guard keeps a repeated assignment of the same value from registering a
        // change or flagging the object dirty; every tracked setter below follows this pattern.
        if (_ADR_HUB_Id != value)
        {
          // RegisterChange runs before the assignment, while the field still holds the old value,
          // and records the change under the property number that SerializeV2 later uses.
          RegisterChange((int)PropertyNumbers.ADR_HUB_Id, value, "ADR_HUB_Id");

          _ADR_HUB_Id = value;
          this.SetDataChanged(true, "ADR_HUB_Id");
        }
      }
    }

    /// <summary>
    /// Unlike the tracked setters, this one skips RegisterChange, so a change here only reaches
    /// SetDataChanged.
    /// </summary>
    public int ADR_ACD_OFF_Id
    {
      get { return this._ADR_ACD_OFF_Id; }
      set
      {
        if (_ADR_ACD_OFF_Id != value)
        {
          _ADR_ACD_OFF_Id = value;
          this.SetDataChanged(true, "ADR_ACD_OFF_Id");
        }
      }
    }

    public int ADR_ACD_Id
    {
      get { return this._ADR_ACD_Id; }
      set
      {
        if (_ADR_ACD_Id != value)
        {
          _ADR_ACD_Id = value;
          this.SetDataChanged(true, "ADR_ACD_Id");
        }
      }
    }

    public String ADR_AddrLine1
    {
      get { return this._ADR_AddrLine1; }
      set
      {
        if (_ADR_AddrLine1 != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_AddrLine1, value, "ADR_AddrLine1");

          _ADR_AddrLine1 = value;
          this.SetDataChanged(true, "ADR_AddrLine1");
        }
      }
    }

    public String ADR_AddrLine2
    {
      get { return this._ADR_AddrLine2; }
      set
      {
        if (_ADR_AddrLine2 != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_AddrLine2, value, "ADR_AddrLine2");

          _ADR_AddrLine2 = value;
          this.SetDataChanged(true, "ADR_AddrLine2");
        }
      }
    }

    public String ADR_AddrLine3
    {
      get { return this._ADR_AddrLine3; }
      set
      {
        if (_ADR_AddrLine3 != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_AddrLine3, value, "ADR_AddrLine3");

          _ADR_AddrLine3 = value;
          this.SetDataChanged(true, "ADR_AddrLine3");
        }
      }
    }

    public String ADR_Company
    {
      get { return this._ADR_Company; }
      set
      {
        if (_ADR_Company != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_Company, value, "ADR_Company");

          _ADR_Company = value;
          this.SetDataChanged(true, "ADR_Company");
        }
      }
    }

    public String ADR_Street
    {
      get { return this._ADR_Street; }
      set
      {
        if (_ADR_Street != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_Street, value, "ADR_Street");

          _ADR_Street = value;
          this.SetDataChanged(true, "ADR_Street");
        }
      }
    }

    public String ADR_StreetNo
    {
      get { return this._ADR_StreetNo; }
      set
      {
        if (_ADR_StreetNo != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_StreetNo, value, "ADR_StreetNo");

          _ADR_StreetNo = value;
          this.SetDataChanged(true, "ADR_StreetNo");
        }
      }
    }

    public String ADR_ZipCode
    {
      get { return this._ADR_ZipCode; }
      set
      {
        if (_ADR_ZipCode != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_ZipCode, value, "ADR_ZipCode");

          _ADR_ZipCode = value;
          this.SetDataChanged(true, "ADR_ZipCode");
        }
      }
    }

    public String ADR_City
    {
      get { return this._ADR_City; }
      set
      {
        if (_ADR_City != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_City, value, "ADR_City");

          _ADR_City = value;
          this.SetDataChanged(true, "ADR_City");
        }
      }
    }

    public String ADR_State
    {
      get { return this._ADR_State; }
      set
      {
        if (_ADR_State != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_State, value, "ADR_State");

          _ADR_State = value;
          this.SetDataChanged(true, "ADR_State");
        }
      }
    }

    public String ADR_EntreCode
    {
      get { return this._ADR_EntreCode; }
      set
      {
        if (_ADR_EntreCode != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_EntreCode, value, "ADR_EntreCode");

          _ADR_EntreCode = value;
          this.SetDataChanged(true, "ADR_EntreCode");
        }
      }
    }

    public String ADR_Phone
    {
      get { return this._ADR_Phone; }
      set
      {
        if (_ADR_Phone != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_Phone, value, "ADR_Phone");

          _ADR_Phone = value;
          this.SetDataChanged(true, "ADR_Phone");
        }
      }
    }

    public String ADR_Fax
    {
      get { return this._ADR_Fax; }
      set
      {
        if (_ADR_Fax != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_Fax, value, "ADR_Fax");

          _ADR_Fax = value;
          this.SetDataChanged(true, "ADR_Fax");
        }
      }
    }

    public String ADR_Zone
    {
      get { return this._ADR_Zone; }
      set
      {
        if (_ADR_Zone != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_Zone, value, "ADR_Zone");

          _ADR_Zone = value;
          this.SetDataChanged(true, "ADR_Zone");
        }
      }
    }

    public String ADR_EmailAddress
    {
      get { return this._ADR_EmailAddress; }
      set
      {
        if (_ADR_EmailAddress != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_EmailAddress, value, "ADR_EmailAddress");

          _ADR_EmailAddress = value;
          this.SetDataChanged(true, "ADR_EmailAddress");
        }
      }
    }

    public String ADR_DriverMessage
    {
      get { return this._ADR_DriverMessage; }
      set
      {
        if (_ADR_DriverMessage != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_DriverMessage, value, "ADR_DriverMessage");

          _ADR_DriverMessage = value;
          this.SetDataChanged(true, "ADR_DriverMessage");
        }
      }
    }

    public String ADR_Info
    {
      get { return this._ADR_Info; }
      set
      {
        if (_ADR_Info != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_Info, value, "ADR_Info");

          _ADR_Info = value;
          this.SetDataChanged(true, "ADR_Info");
        }
      }
    }

    public String ADR_Country
    {
      get { return _ADR_Country; }
      set
      {
        if (_ADR_Country != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_Country, value, "ADR_Country");

          _ADR_Country = value;
          this.SetDataChanged(true, "ADR_Country");
        }
      }
    }

    public String ADR_HUB_Name
    {
      get { return _ADR_HUB_Name; }
      set
      {
        if (_ADR_HUB_Name != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_HUB_Name, value, "ADR_HUB_Name");

          _ADR_HUB_Name = value;
          this.SetDataChanged(true, "ADR_HUB_Name");
        }
      }
    }

    public String ADR_HUB_Text
    {
      get { return _ADR_HUB_Text; }
      set
      {
        if (_ADR_HUB_Text != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_HUB_Text, value, "ADR_HUB_Text");

          _ADR_HUB_Text = value;
          this.SetDataChanged(true, "ADR_HUB_Text");
        }
      }
    }

    public int ADR_COU_Id
    {
      get { return _ADR_COU_Id; }
      set
      {
        if (_ADR_COU_Id != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_COU_Id, value, "ADR_COU_Id");

          _ADR_COU_Id = value;
          this.SetDataChanged(true, "ADR_COU_Id");
        }
      }
    }

    public decimal ADR_Longitude
    {
      get { return this._ADR_Longitude; }
      set
      {
        if (_ADR_Longitude != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_Longitude, value, "ADR_Longitude");

          _ADR_Longitude = value;
          this.SetDataChanged(true, "ADR_Longitude");
        }
      }
    }
    public decimal ADR_Latitude
    {
      get { return this._ADR_Latitude; }
      set
      {
        if (_ADR_Latitude != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_Latitude, value, "ADR_Latitude");

          _ADR_Latitude = value;
          this.SetDataChanged(true, "ADR_Latitude");
        }
      }
    }

    /// <summary>
    /// Only flagged through SetDataChanged; neither serializer carries this value.
    /// </summary>
    public bool ADR_ManualEditPosition
    {
      get { return _ADR_ManualEditPosition; }
      set
      {
        if (this._ADR_ManualEditPosition != value)
        {
          this._ADR_ManualEditPosition = value;
          SetDataChanged(true, "ADR_ManualEditPosition");
        }
      }
    }

    public int ADR_APA_Id
    {
      get { return _ADR_APA_Id; }
      set
      {
        if (_ADR_APA_Id != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_APA_Id, value, "ADR_APA_Id");

          _ADR_APA_Id = value;
          this.SetDataChanged(true, "ADR_APA_Id");
        }
      }
    }

    //ExternalId
    public String ADR_ExternalId
    {
      get { return _ADR_ExternalId; }
      set
      {
        if (_ADR_ExternalId != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_ExternalId, value, "ADR_ExternalId");

          _ADR_ExternalId = value;
          this.SetDataChanged(true, "ADR_ExternalId");
        }
      }
    }

    //FromFerryAdjacent
    public bool ADR_FromFerryAdjacent
    {
      get { return this._ADR_FromFerryAdjacent; }
      set
      {
        if (_ADR_FromFerryAdjacent != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_FromFerryAdjacent, value, "ADR_FromFerryAdjacent");

          _ADR_FromFerryAdjacent = value;
          this.SetDataChanged(true, "ADR_FromFerryAdjacent");
        }
      }
    }

    //ToFerryAdjacent
    public bool ADR_ToFerryAdjacent
    {
      get { return this._ADR_ToFerryAdjacent; }
      set
      {
        if (_ADR_ToFerryAdjacent != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_ToFerryAdjacent, value, "ADR_ToFerryAdjacent");

          _ADR_ToFerryAdjacent = value;
          this.SetDataChanged(true, "ADR_ToFerryAdjacent");
        }
      }
    }


    public int ADR_Order
    {
      get { return _ADR_Order; }
      set
      {
        if (_ADR_Order != value)
        {
          RegisterChange((int)PropertyNumbers.ADR_Order, value, "ADR_Order");

          _ADR_Order = value;
          this.SetDataChanged(true, "ADR_Order");
        }
      }
    }

    //AdressType
    public AdressType Type
    {
      get { return _type; }
      set
      {
        // SetDataChanged is called here before _type is assigned, the reverse of the other
        // setters, so any code it triggers still sees the old type.
        if (_type != value)
        {
          RegisterChange((int)PropertyNumbers.Type, value, "Type");
          this.SetDataChanged(true, "Type");
          _type = value;
        }
        // _extraData is written on every assignment, even when the type is unchanged; assigning
        // AdressType.From always leaves _extraData at 1.
        _extraData = (int)value;
      }
    }

    /// <summary>
    /// The setter swaps the whole list without re-parenting, so a replacement list should already
    /// have this address as its parent.
    /// </summary>
    public ObjectListWithParent<ShipmentConsignmentAddress, Address> ConsignmentAddress
    {
      get { return _consignmentAddress; }
      set { _consignmentAddress = value; }
    }

    /// <summary>
    /// Produces the text-format record, or "" when there is nothing to send; callers treat the
    /// empty string as no record.
    /// </summary>
    public string Serialize(SerializeMethod method)
    {
      // Outside file output, a record is written only when this object is answering a response or
      // still needs syncing; for SerializeMethod.File both flags are ignored.
      if (!base.Response && !base.SyncRequired && method != SerializeMethod.File)
        return "";

      // For uploads to the server, CheckForLastSerilizeTimeAndSetTime must also return true; a
      // false result suppresses the record entirely.
      if (method == SerializeMethod.ToServer && !CheckForLastSerilizeTimeAndSetTime())
        return "";

      StringBuilder _sb = new StringBuilder();

      StartObject(_sb, "ADR");

      // The id is written even when ContainsData is false, so an id-only record can still identify
      // the address.
      SerializeId(_sb);

      // The letter codes must match the switch in Deserialize. Codes N, O and W are not used, and
      // the fields written are exactly the ones Deserialize resets before reading.
      if (base.ContainsData)
      {
        AddField(_sb, "A", this.ADR_AddrLine1);
        AddField(_sb, "B", this.ADR_Company);
        AddField(_sb, "C", this.ADR_Street);
        AddField(_sb, "D", this.ADR_StreetNo);
        AddField(_sb, "E", this.ADR_ZipCode);
        AddField(_sb, "F", this.ADR_City);
        AddField(_sb, "G", this.ADR_State);
        AddField(_sb, "H", this.ADR_EntreCode);
        AddField(_sb, "I", this.ADR_Phone);
        AddField(_sb, "J", this.ADR_Fax);
        AddField(_sb, "K", this.ADR_EmailAddress);
        AddField(_sb, "L", this.ADR_Longitude);
        AddField(_sb, "M", this.ADR_Latitude);
        AddField(_sb, "P", this.ADR_DriverMessage);
        AddField(_sb, "Q", (int)this.Type);
        AddField(_sb, "R", this.ADR_HUB_Id);
        AddField(_sb, "S", this.ADR_Zone);
        AddField(_sb, "T", this.ADR_Info);
        AddField(_sb, "U", this.ADR_ExternalId);
        AddField(_sb, "V", this.ADR_AddrLine2);
        AddField(_sb, "X", this.ADR_AddrLine3);
      }

      EndObject(_sb);

      return _sb.ToString();
    }

    public void Deserialize(ObjectData o, SerializeMethod method)
    {
      // Both counters are incremented once per record, before any field is read.
      _totalDeserializeItemCount++;
      _deserializeItemCount++;

      DeserializeId(o, method);

      // Every field the text format carries is reset first, so a code absent from the record
      // yields an empty string, 0 or Undetermined rather than a stale value.
      this._ADR_AddrLine1 = "";
      this._ADR_AddrLine2 = "";
      this._ADR_AddrLine3 = "";
      this._ADR_Company = "";
      this._ADR_Street = "";
      this._ADR_StreetNo = "";
      this._ADR_ZipCode = "";
      this._ADR_City = "";
      this._ADR_State = "";
      this._ADR_EntreCode = "";
      this._ADR_Phone = "";
      this._ADR_Fax = "";
      this._ADR_EmailAddress = "";
      this._ADR_DriverMessage = "";
      this._ADR_Info = "";
      this._ADR_Longitude = 0;
      this._ADR_Latitude = 0;
      this._ADR_HUB_Id = 0;
      this._ADR_Zone = "";
      this._ADR_ExternalId = "";
      this._type = AdressType.Undetermined;

      // Fields are assigned directly, not through the setters, so incoming text data registers no
      // change and does not call SetDataChanged; unrecognised codes fall through the switch and
      // are ignored.
      foreach (FieldData f in o.Fields)
      {
        switch (f.Code)
        {
          case "A":
            this._ADR_AddrLine1 = f.Value;
            break;
          case "B":
            this._ADR_Company = f.Value;
            break;
          case "C":
            this._ADR_Street = f.Value;
            break;
          case "D":
            this._ADR_StreetNo = f.Value;
            break;
          case "E":
            this._ADR_ZipCode = f.Value;
            break;
          case "F":
            this._ADR_City = f.Value;
            break;
          case "G":
            this._ADR_State = f.Value;
            break;
          case "H":
            this._ADR_EntreCode = f.Value;
            break;
          case "I":
            this._ADR_Phone = f.Value;
            break;
          case "J":
            this._ADR_Fax = f.Value;
            break;
          case "K":
            this._ADR_EmailAddress = f.Value;
            break;
          case "L":
            this._ADR_Longitude = GetDecimal(f.Value);
            break;
          case "M":
            this._ADR_Latitude = GetDecimal(f.Value);
            break;
          case "P":
            this._ADR_DriverMessage = f.Value;
            break;
          case "Q":
            // The integer is cast straight to the enum, so a value outside 0 to 2 is stored as an
            // unnamed AdressType value.
            this._type = (AdressType)GetInt(f.Value);
            break;
          case "R":

            this._ADR_HUB_Id = GetInt(f.Value);
            break;
          case "S":

            this._ADR_Zone = f.Value;
            break;

          case "T":
            this._ADR_Info = f.Value;
            break;
          case "U":
            this._ADR_ExternalId = f.Value;
            break;
          case "V":
            this._ADR_AddrLine2 = f.Value;
            break;
          case "X":
            this._ADR_AddrLine3 = f.Value;
            break;
        }
      }

      // Once a server response has been applied, SyncRequired is cleared so the next Serialize
      // call returns "" unless a later edit sets it again.
      if (base.Response)
        base.SyncRequired = false;
    }

    /// <summary>
    /// Writes nothing at all unless HasChanges reports something to send for this method and
    /// includeAll setting.
    /// </summary>
    public void SerializeV2(BinarySerializer bs, SerializeMethod method, bool includeAll, DeviceInformation os)
    {
      if (HasChanges(method, includeAll))
      {
        // The start position and item count are captured so the whole table block can be rolled
        // back if no data items end up being written.
        var startPosition = bs.Position;
        var startNumberOfDataItems = bs.DataItemsSerialized;

        SerializeV2StartTable(bs);

        SerializeV2BasicTableData(bs, includeAll);

        // Each call passes the property number, the current value and its default; the defaults
        // here are 0, "", default(decimal) and false, matching the field initialisers.
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_HUB_Id, ADR_HUB_Id, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_AddrLine1, ADR_AddrLine1, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_AddrLine2, ADR_AddrLine2, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_AddrLine3, ADR_AddrLine3, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_Company, ADR_Company, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_Street, ADR_Street, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_StreetNo, ADR_StreetNo, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_ZipCode, ADR_ZipCode, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_City, ADR_City, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_State, ADR_State, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_EntreCode, ADR_EntreCode, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_Phone, ADR_Phone, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_Fax, ADR_Fax, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_Zone, ADR_Zone, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_EmailAddress, ADR_EmailAddress, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_Longitude, ADR_Longitude, default, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_Latitude, ADR_Latitude, default, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_DriverMessage, ADR_DriverMessage, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_Info, ADR_Info, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_ExternalId, ADR_ExternalId, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.Type, (int)Type, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_Country, ADR_Country, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_COU_Id, ADR_COU_Id, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_HUB_Name, ADR_HUB_Name, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_HUB_Text, ADR_HUB_Text, "", includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_FromFerryAdjacent, ADR_FromFerryAdjacent, false, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_ToFerryAdjacent, ADR_ToFerryAdjacent, false, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_Order, ADR_Order, 0, includeAll);
        SerializeV2Data(bs, (int)PropertyNumbers.ADR_APA_Id, ADR_APA_Id, 0, includeAll);

        // Children are written inside this address's table block, after its own properties and
        // before its change list, so they nest under the parent in the stream.
        foreach (ShipmentConsignmentAddress m in this._consignmentAddress)
          m.SerializeV2(bs, method, includeAll, os);

        SerializeChanges(bs, method, os);

        SerializeV2EndTable(bs);

        // When the item count did not move, the position is reset to where the block began, so the
        // start and end table markers just written are overwritten by whatever follows.
        if (bs.DataItemsSerialized == startNumberOfDataItems)
          bs.Position = startPosition;

        // FileDiff output marks the object as written to file; other methods leave
        // SerializedToFile untouched.
        if (method == SerializeMethod.FileDiff)
          SerializedToFile = true;
      }
    }

    /// <summary>
    /// Values are assigned through the public setters, so unlike the text Deserialize each real
    /// change calls RegisterChange and SetDataChanged; an unknown property number is ignored.
    /// </summary>
    protected override void DeserializeV2(int propertyNumber, object data, DeviceInformation os)
    {
      switch ((PropertyNumbers)propertyNumber)
      {
        case PropertyNumbers.ADR_HUB_Id:
          // The unboxing casts require data to hold exactly the matching type (int, string,
          // decimal or bool); any other boxed type throws InvalidCastException.
          ADR_HUB_Id = (int)data;
          break;

        case PropertyNumbers.ADR_AddrLine1:
          ADR_AddrLine1 = (string)data;
          break;

        case PropertyNumbers.ADR_AddrLine2:
          ADR_AddrLine2 = (string)data;
          break;

        case PropertyNumbers.ADR_AddrLine3:
          ADR_AddrLine3 = (string)data;
          break;

        case PropertyNumbers.ADR_Company:
          ADR_Company = (string)data;
          break;

        case PropertyNumbers.ADR_Street:
          ADR_Street = (string)data;
          break;

        case PropertyNumbers.ADR_StreetNo:
          ADR_StreetNo = (string)data;
          break;

        case PropertyNumbers.ADR_ZipCode:
          ADR_ZipCode = (string)data;
          break;

        case PropertyNumbers.ADR_City:
          ADR_City = (string)data;
          break;

        case PropertyNumbers.ADR_State:
          ADR_State = (string)data;
          break;

        case PropertyNumbers.ADR_EntreCode:
          ADR_EntreCode = (string)data;
          break;

        case PropertyNumbers.ADR_Phone:
          ADR_Phone = (string)data;
          break;

        case PropertyNumbers.ADR_Fax:
          ADR_Fax = (string)data;
          break;

        case PropertyNumbers.ADR_Zone:
          ADR_Zone = (string)data;
          break;

        case PropertyNumbers.ADR_EmailAddress:
          ADR_EmailAddress = (string)data;
          break;

        case PropertyNumbers.ADR_DriverMessage:
          ADR_DriverMessage = (string)data;
          break;

        case PropertyNumbers.ADR_Info:
          ADR_Info = (string)data;
          break;

        case PropertyNumbers.ADR_Longitude:
          ADR_Longitude = (decimal)data;
          break;

        case PropertyNumbers.ADR_Latitude:
          ADR_Latitude = (decimal)data;
          break;

        case PropertyNumbers.ADR_ExternalId:
          ADR_ExternalId = (string)data;
          break;

        case PropertyNumbers.Type:
          // The boxed value is unboxed as int and then converted, matching how SerializeV2 writes
          // (int)Type.
          Type = (AdressType)(int)data;
          break;

        case PropertyNumbers.ADR_Country:
          ADR_Country = (string)data;
          break;

        case PropertyNumbers.ADR_COU_Id:
          ADR_COU_Id = (int)data;
          break;

        case PropertyNumbers.ADR_HUB_Name:
          ADR_HUB_Name = (string)data;
          break;

        case PropertyNumbers.ADR_HUB_Text:
          ADR_HUB_Text = (string)data;
          break;

        case PropertyNumbers.ADR_FromFerryAdjacent:
          ADR_FromFerryAdjacent = (bool)data;
          break;

        case PropertyNumbers.ADR_ToFerryAdjacent:
          ADR_ToFerryAdjacent = (bool)data;
          break;

        case PropertyNumbers.ADR_Order:
          ADR_Order = (int)data;
          break;

        case PropertyNumbers.ADR_APA_Id:
          ADR_APA_Id = (int)data;
          break;
      }
    }

    /// <summary>
    /// No field of Address holds a time, so there is nothing to shift by ticks.
    /// </summary>
    public override void AdjustTimes(long ticks)
    {
    }

    /// <summary>
    /// Looks up a string field by its property name. For example, "ADR_City" returns the city,
    /// while "ADR_HUB_Name", "ADR_Country" and any non-string or unknown key fall through to "".
    /// </summary>
    public string GetStringValueFromKey(string key)
    {
      switch (key)
      {
        case "ADR_AddrLine1":
          return _ADR_AddrLine1;
        case "ADR_AddrLine2":
          return _ADR_AddrLine2;
        case "ADR_AddrLine3":
          return _ADR_AddrLine3;
        case "ADR_Company":
          return _ADR_Company;
        case "ADR_Street":
          return _ADR_Street;
        case "ADR_StreetNo":
          return _ADR_StreetNo;
        case "ADR_ZipCode":
          return _ADR_ZipCode;
        case "ADR_City":
          return _ADR_City;
        case "ADR_State":
          return _ADR_State;
        case "ADR_EntreCode":
          return _ADR_EntreCode;
        case "ADR_Phone":
          return _ADR_Phone;
        case "ADR_Fax":
          return _ADR_Fax;
        case "ADR_Zone":
          return _ADR_Zone;
        case "ADR_EmailAddress":
          return _ADR_EmailAddress;
        case "ADR_DriverMessage":
          return _ADR_DriverMessage;
        case "ADR_Info":
          return _ADR_Info;
      }

      return "";
    }

    /// <summary>
    /// Works with DeserializeV2GetOrCreateChildObject, which sets tableData.Exists first. An object
    /// that was found in the list returns true and is left alone, while a newly created consignment
    /// address is appended here and marked as existing.
    /// </summary>
    protected override bool DeserializeV2AddChildObject(TableData tableData, SyncBase syncObject, SerializeMethod method, List<SyncBase> changes)
    {
      if (tableData.Exists)
        return true;

      // Any other child type is neither added nor marked, and the method returns false.
      if (syncObject is ShipmentConsignmentAddress)
      {
        ShipmentConsignmentAddress consignmentAddress = syncObject as ShipmentConsignmentAddress;
        _consignmentAddress.Add(consignmentAddress);
        tableData.Exists = true;

        // The return value is false both when the child was just attached and when the type is not
        // handled, so only true carries meaning here: the child was already present.
        return false;
      }

      return false;
    }

    /// <summary>
    /// Only ShipmentConsignmentAddress children are handled; any other table returns null.
    /// </summary>
    protected override SyncBase DeserializeV2GetOrCreateChildObject(TableData tableData, int ACD_OFF_Id, int ACD_Id)
    {
      switch (tableData.Table)
      {
        case Tables.ShipmentConsignmentAddress:

          // Lookup is by tableData.Key; a hit returns the existing instance so its properties are
          // updated in place.
          if (_consignmentAddress.Contains(tableData.Key))
          {
            tableData.Exists = true;
            return _consignmentAddress[tableData.Key];
          }
          else
          {
            // A new child is not yet in the list; Exists = false tells DeserializeV2AddChildObject
            // to append it later.
            tableData.Exists = false;
            ShipmentConsignmentAddress address = ObjectCreator.InjectedObjectOrDefault.CreateShipmentConsignmentAddress();
            // The new child takes its identity from the same key, so a later lookup by that key
            // finds it once it has been added.
            address.SetIdentityFromKey(tableData.Key);
            return address;
          }
      }

      return null;
    }

    /// <summary>
    /// Compares identity, not content: two addresses are equal when both XXX_Id and OFF_Id match.
    /// </summary>
    public static bool operator ==(Address lhs, Address rhs)
    {
      // The null-conditional reads give int? values, so two null references compare equal. A null
      // against an address whose ids are 0 and 0 compares unequal, because null == 0 is false for
      // lifted ints.
      return (lhs?.XXX_Id == rhs?.XXX_Id) && (lhs?.OFF_Id == rhs?.OFF_Id);
    }

    public static bool operator !=(Address lhs, Address rhs)
    {
      // This is the exact logical negation of ==; with lifted ints, null != 0 is true, so a null
      // and a non-null address always differ.
      return (lhs?.XXX_Id != rhs?.XXX_Id) || (lhs?.OFF_Id != rhs?.OFF_Id);
    }

    public override bool Equals(object obj)
    {
      // The type pattern makes a null or non-Address argument return false before == is reached.
      return obj is Address address && address == this;
    }

    /// <summary>
    /// Content comparison, independent of ids. Coordinates, phone, fax, email, messages and
    /// external id are not compared, and compareAddress must not be null, since its members are
    /// read directly.
    /// </summary>
    public bool SameAddress(Address compareAddress)
    {
      return
        ADR_AddrLine1 == compareAddress.ADR_AddrLine1 &&
        ADR_AddrLine2 == compareAddress.ADR_AddrLine2 &&
        ADR_AddrLine3 == compareAddress.ADR_AddrLine3 &&
        ADR_City == compareAddress.ADR_City &&
        ADR_Company == compareAddress.ADR_Company &&
        ADR_Country == compareAddress.ADR_Country &&
        ADR_HUB_Id == compareAddress.ADR_HUB_Id &&
        ADR_State == compareAddress.ADR_State &&
        ADR_Street == compareAddress.ADR_Street &&
        ADR_StreetNo == compareAddress.ADR_StreetNo &&
        ADR_ZipCode == compareAddress.ADR_ZipCode &&
        ADR_Zone == compareAddress.ADR_Zone
        ;
    }

    public override int GetHashCode()
    {
      // The hash uses the same two values as ==, so addresses that compare equal always hash
      // alike.
      return HashCode.Combine(XXX_Id, OFF_Id);
    }
  }
}
