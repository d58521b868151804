/*
 * Plays a packaged asset file through one static MediaPlayer that all instances share. Each call
 * reuses or creates the player, loads the asset, prepares it synchronously, and starts playback
 * from the Prepared handler. On completion, the player is released and cleared. Errors are logged,
 * not thrown.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Microsoft.Extensions.Logging;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
using Cyritia.Main.Mobile.Driver.Services;
using System;

namespace Cyritia.Main.Mobile.Driver.Droid.Services
{
    public class AudioPlayService : IAudioPlayService
    {
        static MediaPlayer _player;
        public void PlayAudioFile(string fileName)
        {
            try
            {
                // Null means no player yet or the last one was released on completion; Reset
                // returns an existing player to idle so a new data source is allowed.
                if (_player == null)
                    _player = new MediaPlayer();
                else
                    _player.Reset();

                AssetFileDescriptor afd = global::Android.App.Application.Context.Assets.OpenFd(fileName);
                // The asset's offset and length pick its slice of the package file.
                _player.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);

                _player.Prepared += (s, e) =>
                {
                    _player.Start();
                };

                _player.Completion += (sender, e) =>
                {
                    try
                    {
                        _player.Release();
                        _player = null;
                    }
                    catch { }
                };


                _player.Prepare();
            }
            catch (Exception ex)
            {
                CyritiaUtil.LogError(ex);
            }
        }
    }
}
