// Stand-in for NAudio's WaveOutEvent (an audio output device): reads its provider through at the real rate on a thread, makes no sound, then raises PlaybackStopped.
using System;
using System.Diagnostics;
using System.Threading;

namespace NAudio.Wave
{
    /// <summary>
    /// Unlike NAudio's WaveOutEvent, this stub has no Pause, Volume, DesiredLatency or
    /// DeviceNumber, so playback can only be started and stopped.
    /// </summary>
    public class WaveOutEvent : IDisposable
    {
        readonly SynchronizationContext context = SynchronizationContext.Current;
        IWaveProvider provider;
        ManualResetEventSlim stopRequest;

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public PlaybackState PlaybackState { get; private set; }

        public void Init(IWaveProvider waveProvider)
        {
            provider = waveProvider;
        }

        public void Play()
        {
            if (provider == null)
            {
                throw new InvalidOperationException("Must call Init first");
            }
            if (PlaybackState == PlaybackState.Playing)
            {
                return;
            }
            PlaybackState = PlaybackState.Playing;
            ManualResetEventSlim stop = stopRequest = new ManualResetEventSlim();
            new Thread(() => Run(stop)) { IsBackground = true, Name = "WaveOutEvent" }.Start();
        }

        void Run(ManualResetEventSlim stop)
        {
            Exception error = null;
            try
            {
                WaveFormat format = provider.WaveFormat;
                int block = Math.Max(1, format.BlockAlign);
                byte[] buffer = new byte[Math.Max(block, format.AverageBytesPerSecond / 10 / block * block)];
                Stopwatch clock = Stopwatch.StartNew();
                long played = 0;
                while (!stop.IsSet)
                {
                    int read = provider.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        break;
                    }
                    played += read;
                    long ahead = played * 1000 / format.AverageBytesPerSecond - clock.ElapsedMilliseconds;
                    if (ahead > 0)
                    {
                        stop.Wait((int)ahead);
                    }
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            if (!stop.IsSet)
            {
                PlaybackState = PlaybackState.Stopped;
            }
            StoppedEventArgs args = new StoppedEventArgs(error);
            if (context != null)
            {
                context.Post(_ => PlaybackStopped?.Invoke(this, args), null);
            }
            else
            {
                PlaybackStopped?.Invoke(this, args);
            }
        }

        public void Stop()
        {
            if (PlaybackState != PlaybackState.Stopped)
            {
                PlaybackState = PlaybackState.Stopped;
                stopRequest.Set();
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
