/*
 * Describes one changed property of a synced object: its table, property number, new value, the
 * object itself, and the object's OFF_Id and XXX_Id.
 */
namespace Cyritia.Main.Mobile.SyncData;

using System;

public class DataChange
{
    public SyncBase.Tables Table { get; set; }
    public DataChange()
    {
    }
    /// <summary>
    /// A null dataObject gives OFF_Id and DCA_XXX_Id the value 0.
    /// </summary>
    public DataChange(SyncBase dataObject, SyncBase.Tables table, int propertyNumber, object value)
    {
        OFF_Id = dataObject?.OFF_Id ?? 0;
        DCA_XXX_Id = dataObject?.XXX_Id ?? 0;
        Table = table;
        PropertyNumber = propertyNumber;
        Value = value;

        DataObject = dataObject;
    }

    /// <summary>
    /// Converts the enum to its number, so DamageEvent.PropertyNumbers.DAE_Order gives 3; OFF_Id
    /// and DCA_XXX_Id stay 0.
    /// </summary>
    public DataChange(SyncBase dataObject, SyncBase.Tables table, Enum propertyNumber, object value)
    {
        Table = table;
        PropertyNumber = Convert.ToInt32(propertyNumber);
        Value = value;

        DataObject = dataObject;
    }

    public int OFF_Id { get; set; }
    public int DCA_XXX_Id { get; set; }

    public int PropertyNumber { get; set; }
    public object Value { get; set; }
    public SyncBase DataObject { get; set; }
    public bool SerializeAttemptMade { get; set; }
}
