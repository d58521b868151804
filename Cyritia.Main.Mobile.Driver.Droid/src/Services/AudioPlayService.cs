/*
 * Plays an asset file through one static MediaPlayer shared by all instances. An existing player
 * is reset, otherwise a new one is made. The asset's descriptor range is set as the source, and
 * handlers start playback when prepared and release the player on completion. Prepare is then
 * called. Any exception is logged rather than thrown.
 */
using Android.App;
using Android.Media;
using System;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Services;

namespace Cyritia.Main.Mobile.Driver.Droid.Services
{
    public class AudioPlayService : IAudioPlayService
    {
        private static MediaPlayer _player;

        public void PlayAudioFile(string fileName)
        {
            try
            {
                if (_player == null)
                {
                    _player = new MediaPlayer();
                }
                else
                {
                    _player.Reset();
                }

                var afd = Application.Context.Assets.OpenFd(fileName);
                // Passing the start offset and length limits playback to the asset's own range
                // within the descriptor's file.
                _player.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);
                _player.Prepared += (s, e) =>
                {
                    _player.Start();
                };

                _player.Completion += (s, e) =>
                {
                    try
                    {
                        _player.Release();
                        // Clearing the field makes the next call create a fresh player instead of
                        // resetting a released one.
                        _player = null;
                    }
                    catch
                    {
                    } //end try
                };

                // Prepare blocks until ready, and the Prepared handler above then starts playback.
                _player.Prepare();
            }
            catch (Exception ex)
            {
                Util.LogError(ex);
            }
        }
    }
}
