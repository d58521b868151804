/*
 * Copies an incoming scan value into the proof-of-delivery comment, with haptic or vibration
 * feedback, only while the scan-comment field is shown.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Messages;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ProofOfDeliveryComponent : ActionComponent, IDisposable
{
	private void OnScanResultReceived(object recipient, ScanResultMessage message)
	{
		// Scans that arrive while this field is hidden are ignored.
		if (PODVM.PodScanCommentVisible)
		{
			SoundManager.HapticOrVibrate(false);
			PODVM.Comment = message.Value;
		}
	}
}
