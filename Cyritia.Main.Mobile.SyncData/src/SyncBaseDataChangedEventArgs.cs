/*
 * Event data that holds one settable property name, given at construction.
 */
namespace Cyritia.Main.Mobile.SyncData
{
  public class SyncBaseDataChangedEventArgs : System.EventArgs
  {
    public SyncBaseDataChangedEventArgs(string propertyName)
    {
      PropertyName = propertyName;
    }

    public string PropertyName { get; set; }
  }
}
