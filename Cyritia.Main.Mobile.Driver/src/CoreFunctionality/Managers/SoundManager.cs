/*
 * Plays feedback sounds and vibrations: PlaySoundFile maps a sound type to an audio file and, by
 * default, adds a long haptic pulse, which falls back to a timed vibration where haptics are not
 * supported.
 */
using Cyritia.Main.Mobile.Driver.Services;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
public class SoundManager
{
    public static void PlaySoundFile(Enums.Sound? soundType = null, bool vibrate = true)
    {
        // A null or unlisted sound type plays buzz.mp3.
        var fileName = soundType switch
        {
            Enums.Sound.Beep => "beep.mp3",
            Enums.Sound.ScanAlarm => "scanalarm.mp3",
            Enums.Sound.Buzz => "buzz.mp3",
            _ => "buzz.mp3"
        };
        DependencyService.Get<IAudioPlayService>().PlayAudioFile(fileName);

        if (vibrate) HapticOrVibrate(true);
    }

    public static void HapticOrVibrate(bool isLong = false)
    {
        // Runs on the main thread; errors other than unsupported haptics are silently dropped, so
        // feedback never throws to the caller.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                HapticFeedback.Perform(isLong ? HapticFeedbackType.LongPress : HapticFeedbackType.Click);
            }
            catch (FeatureNotSupportedException)
            {
                Vibrate(isLong);
            }
            catch (Exception)
            {
            }
        });
    }

    public static void Vibrate(bool isLong = false)
    {
        // A long vibration lasts 400 ms and a short one 200 ms; any failure is ignored.
        var timeSpan = TimeSpan.FromMilliseconds(isLong ? 400 : 200);

        try { Vibration.Vibrate(timeSpan); }
        catch (FeatureNotSupportedException) { }
        catch (Exception) { }
    }
}
