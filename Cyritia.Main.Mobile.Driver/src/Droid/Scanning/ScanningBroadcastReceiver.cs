/*
 * Turns a matching broadcast into a ScanResultMessage on the default weak-reference messenger,
 * carrying the trimmed text of one configured extra.
 */
using Android.Content;

namespace Cyritia.Main.Mobile.Driver.Droid.Scanning;

using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.Messages;

[BroadcastReceiver()]
public class ScanningBroadcastReceiver : BroadcastReceiver
{
    string _actionString;
    string _dataTag;

    public ScanningBroadcastReceiver(string actionString, string dataTag)
    {
        _actionString = actionString;
        _dataTag = dataTag;
    }
    public ScanningBroadcastReceiver() { }

    public override void OnReceive(Context? context, Intent? intent)
    {
        // A null intent or action makes this true through ??, so the broadcast is ignored; a null
        // _actionString is ignored the same way.
        if (!intent?.Action?.Equals(_actionString) ?? true)
        {
            return;
        }
        var scanned = intent!.GetStringExtra(_dataTag);

        if (scanned is not null && !string.IsNullOrWhiteSpace(scanned))
        {
            WeakReferenceMessenger.Default.Send(new ScanResultMessage(scanned.Trim()));
        }
    }
}
