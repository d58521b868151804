namespace Cyritia.Main.Mobile.Driver.Services
{
    public interface IAudioPlayService
    {
        /// <summary>
        /// Plays a sound file shipped with the app, e.g. "beep.mp3".
        /// </summary>
        void PlayAudioFile(string fileName);
    }
}
