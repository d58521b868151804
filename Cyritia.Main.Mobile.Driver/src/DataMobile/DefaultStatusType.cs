/*
 * Driver-side DefaultStatusType: the SyncData DefaultStatusType, subclassed with nothing added.
 */
namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    public class DefaultStatusType : SyncData.DefaultStatusType
    {
    }
}
