/*
 * Plain holder of a two-value Mode enum, Select and Edit; it is no message type.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Cyritia.Main.Mobile.Driver.Messages
{
    public class ScanPageModeMessage
    {
        public enum Mode
        {
            Select,
            Edit,
        }
    }
}
