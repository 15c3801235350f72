/*
 * Plays an audio source through a WPF MediaPlayer and reports its position in seconds.
 * InitializeAsync opens the source and completes once the media reports a positive length, or
 * disposes the player if opening fails. Play and Pause run on the player's dispatcher and keep a
 * state so that repeated calls do nothing. While playing, a one-second timer samples the player's
 * position and restarts a stopwatch, and CurrentPosition adds the stopwatch's elapsed time to the
 * last sample.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;

namespace Esri.ArcGISRuntime.Ogc;

internal class AudioPlayer : BaseAudioPlayer
{
    /// <summary>
    /// Registers a factory with the base class that builds one player for each source string.
    /// </summary>
    internal static void Register() => RegisterPlayerFactory(s => new AudioPlayer(s));

    private readonly MediaPlayer _mediaPlayer;
    /// <summary>
    /// Measures the time since the last position sample, so CurrentPosition keeps advancing between
    /// timer ticks.
    /// </summary>
    private readonly Stopwatch _timerSinceLastUpdate = new();
    private readonly DispatcherTimer _timer;
    private bool _isDisposed;
    private enum PlaybackState { Default, Playing, Paused };
    private PlaybackState _playbackState;

    private double _lastReportedCurrentTime;

    private double _totalDuration = -1;
    
    internal AudioPlayer(string source) : base(source)
    {
        _mediaPlayer = new MediaPlayer();
        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
    }

    private void SetLastReportedCurrentTime()
    {
        if (_isDisposed)
        {
            // Timer may have ticked, but the player is disposed. Nothing to do.
            return;
        }

        _timerSinceLastUpdate.Restart();
        _lastReportedCurrentTime = _mediaPlayer.Position.TotalSeconds;
    }

    private void OnTimerTick(object sender, EventArgs e)
    {
        SetLastReportedCurrentTime();
    }

    protected override Task InitializeAsync()
    {
        var tcs = new TaskCompletionSource<object>();

        EventHandler onMediaReady = null;
        EventHandler<ExceptionEventArgs> onMediaFailed = null;

        // Handles both MediaOpened and BufferingStarted, and finishes initialization only once a
        // positive length is known; otherwise it stays subscribed and waits for the next event.
        onMediaReady = (s, e) =>
        {
            if (s is MediaPlayer player)
            {
                if (player.NaturalDuration.HasTimeSpan)
                {
                    if (player.NaturalDuration.TimeSpan.TotalSeconds > 0)
                    {
                        player.MediaFailed -= onMediaFailed;
                        player.MediaOpened -= onMediaReady;
                        player.BufferingStarted -= onMediaReady;

                        // The tick handler is attached only here, so the one-second resampling
                        // starts only after a successful open.
                        _timer.Tick += OnTimerTick;
                        _totalDuration = player.NaturalDuration.TimeSpan.TotalSeconds;
                        
                        tcs.TrySetResult(null);
                    }
                }
            }
        };

        onMediaFailed = (s, e) =>
        {
            if (s is MediaPlayer player)
            {
                player.MediaFailed -= onMediaFailed;
                player.MediaOpened -= onMediaReady;
                player.BufferingStarted -= onMediaReady;
            }

            Dispose();
            
            // The task completes with the error object as its result instead of faulting, so
            // callers that await it see no exception.
            tcs.TrySetResult(e.ErrorException);
        };

        _mediaPlayer.MediaFailed += onMediaFailed;
        _mediaPlayer.MediaOpened += onMediaReady;
        _mediaPlayer.BufferingStarted += onMediaReady;

        _mediaPlayer.Open(new Uri(Source));

        return tcs.Task;
    }

    protected override void Dispose(bool disposing)
    {
        if (_isDisposed)
        {
            return; // make Dispose idempotent
        }

        _isDisposed = true;

        _timer.Tick -= OnTimerTick;
        _timer.Stop();

        _timerSinceLastUpdate.Stop();

        // Closing/stopping the player must be done on the UI thread or an exception will be thrown.
        if (!_mediaPlayer.Dispatcher.HasShutdownStarted)
        {
            // Invoke blocks until the dispatcher runs the delegate, so the player is stopped and
            // closed before Dispose returns.
            _mediaPlayer.Dispatcher.Invoke(() =>
            {
                _mediaPlayer.Stop();
                _mediaPlayer.Close();
            });
        }
    }

    internal override void Play()
    {
        if (_isDisposed)
        {
            return;
        }
        
        _mediaPlayer.Dispatcher.Invoke(() =>
        {
            // The state is read and written inside the dispatcher call, so a second Play neither
            // restarts the timer nor resamples the position.
            if (_playbackState == PlaybackState.Playing)
            {
                return;
            }

            _playbackState = PlaybackState.Playing;
            
            _mediaPlayer.Play();
            SetLastReportedCurrentTime();
            _timer.Start();
        });
    }

    internal override void Pause()
    {
        if (_isDisposed)
        {
            return;
        }
        
        _mediaPlayer.Dispatcher.Invoke(() =>
        {
            if (_playbackState == PlaybackState.Paused)
            {
                return;
            }

            _playbackState = PlaybackState.Paused;

            _mediaPlayer.Pause();
            SetLastReportedCurrentTime();
            _timer.Stop();

            // The stopwatch was just restarted by the resample, so stopping it keeps the elapsed
            // time near zero and CurrentPosition holds the paused position.
            _timerSinceLastUpdate.Stop();
        });
    }

    /// <summary>
    /// For example, a sample of 12.0 s with 0.4 s on the stopwatch gives 12.4; once disposed it
    /// returns TotalDuration, which stays -1 if the media never opened.
    /// </summary>
    internal override double CurrentPosition =>
        _isDisposed
            ? TotalDuration
            : _lastReportedCurrentTime + _timerSinceLastUpdate.Elapsed.TotalSeconds;

    internal override double TotalDuration => _totalDuration;
}
