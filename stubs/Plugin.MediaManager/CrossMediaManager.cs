// Stand-in for Plugin.MediaManager, the phone's media player (not served here). Playing a
// file:// address takes as long as the track (its length read with TagLibSharp), then raises
// MediaFinished on the SynchronizationContext that Play was called on; Stop, or another Play,
// ends it first. Pause keeps what is left of the track, and PlayPause plays that (or, after a Stop,
// the last file from its start). Each play, pause, resume and stop is written to standard output,
// since there is no speaker.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.EventArguments;

namespace Plugin.MediaManager.Abstractions.EventArguments
{
    public class MediaFinishedEventArgs : EventArgs
    {
    }
}

namespace Plugin.MediaManager.Abstractions
{
    public interface IMediaManager
    {
        event EventHandler<MediaFinishedEventArgs> MediaFinished;
        Task Play(string url);
        Task Pause();
        Task PlayPause();
        Task Stop();
    }
}

namespace Plugin.MediaManager
{
    public static class CrossMediaManager
    {
        /// <summary>
        /// Settable so that a fresh start of the app can begin with a fresh player.
        /// </summary>
        public static IMediaManager Current { get; set; } = new MediaManagerImplementation();
    }

    public class MediaManagerImplementation : IMediaManager
    {
        CancellationTokenSource _playing;
        string _url;
        TimeSpan _remaining;
        DateTime _started;
        bool _paused;

        public event EventHandler<MediaFinishedEventArgs> MediaFinished;

        public Task Play(string url)
        {
            End();
            var path = new Uri(url).LocalPath;
            if (!File.Exists(path))
            {
                Console.WriteLine($"[player] cannot play {url}: no such file");
                return Task.CompletedTask;
            }

            TimeSpan length;
            using (var file = TagLib.File.Create(path))
            {
                length = file.Properties.Duration;
            }

            Console.WriteLine($"[player] play {url} ({length.TotalSeconds:0.#} s)");
            _url = url;
            Run(length);
            return Task.CompletedTask;
        }

        public Task Pause()
        {
            if (_playing != null)
            {
                _remaining -= DateTime.UtcNow - _started;
                End();
                _paused = true;
                Console.WriteLine("[player] pause");
            }

            return Task.CompletedTask;
        }

        public Task PlayPause()
        {
            if (_playing != null)
            {
                return Pause();
            }

            if (!_paused)
            {
                return _url == null ? Task.CompletedTask : Play(_url);
            }

            Console.WriteLine($"[player] resume {_url} ({_remaining.TotalSeconds:0.#} s left)");
            Run(_remaining);
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            End();
            Console.WriteLine("[player] stop");
            return Task.CompletedTask;
        }

        void Run(TimeSpan length)
        {
            var playing = _playing = new CancellationTokenSource();
            _paused = false;
            _remaining = length;
            _started = DateTime.UtcNow;
            var context = SynchronizationContext.Current ?? new SynchronizationContext();
            Task.Delay(length, playing.Token).ContinueWith(t =>
            {
                if (!t.IsCanceled)
                {
                    context.Post(_ =>
                    {
                        if (_playing == playing)
                        {
                            _playing = null;
                        }

                        MediaFinished?.Invoke(this, new MediaFinishedEventArgs());
                    }, null);
                }
            });
        }

        void End()
        {
            _playing?.Cancel();
            _playing = null;
            _paused = false;
        }
    }
}
