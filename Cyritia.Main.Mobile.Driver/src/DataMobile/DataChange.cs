/*
 * Driver-side DataChange that passes all four constructor arguments unchanged to the SyncData
 * DataChange and adds no members.
 */
namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    public class DataChange : SyncData.DataChange
    {
        public DataChange(SyncData.SyncBase dataObject, SyncData.SyncBase.Tables table, int propertyNumber, object value)
            : base(dataObject, table, propertyNumber, value)
        { }
    }
}
