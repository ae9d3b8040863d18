// Stand-in for Easy Movie Texture's MediaPlayerCtrl: a video player component with no decoder and no frames; it opens the media the host lists, plays it out in real time and reports ready, position and end.
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public partial class MediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIAPLAYER_ERROR
    {
        MEDIAPLAYER_ERROR_UNKNOWN,
        MEDIAPLAYER_ERROR_IO
    }

    public delegate void VideoReady();
    public delegate void VideoEnd();
    public delegate void VideoError(MEDIAPLAYER_ERROR errorCode, MEDIAPLAYER_ERROR errorCodeExtra);

    public VideoReady OnReady;
    public VideoEnd OnEnd;
    public VideoError OnVideoError;

    /// <summary>The objects whose material shows the video (nothing is drawn here).</summary>
    public GameObject[] m_TargetMaterial;

    /// <summary>The address last loaded.</summary>
    public string m_strFileName;

    /// <summary>
    /// The media this device can open: address (as Load gets it) to length in milliseconds. The
    /// host fills it; any other address fails to open.
    /// </summary>
    public static readonly Dictionary<string, int> Media = new Dictionary<string, int>();

    enum State { Empty, Opening, Failed, Ready, Playing, Paused, Ended }

    State _State = State.Empty;
    int _Duration;
    double _Position;
    readonly Stopwatch _Clock = new Stopwatch();

    public void Load(string path)
    {
        _Clock.Reset();
        m_strFileName = path;
        _Position = 0;
        _Duration = 0;
        // Opening takes until the next frame, as a device player answers asynchronously.
        _State = State.Opening;
    }

    public void UnLoad()
    {
        _Clock.Reset();
        _State = State.Empty;
        _Duration = 0;
        _Position = 0;
    }

    public void Play()
    {
        if (_State == State.Ready || _State == State.Paused || _State == State.Ended)
        {
            if (_State == State.Ended)
                _Position = 0;
            _State = State.Playing;
            _Clock.Restart();
        }
    }

    public void Pause()
    {
        if (_State == State.Playing)
        {
            _Position = Position;
            _Clock.Reset();
            _State = State.Paused;
        }
    }

    public void Stop()
    {
        if (_State == State.Playing || _State == State.Paused || _State == State.Ended)
        {
            _Clock.Reset();
            _Position = 0;
            _State = State.Ready;
        }
    }

    /// <summary>Length of the loaded media in milliseconds, 0 before it is ready.</summary>
    public int GetDuration()
    {
        return _Duration;
    }

    /// <summary>Playback position as a fraction of the duration.</summary>
    public float GetSeekBarValue()
    {
        return _Duration > 0 ? (float)(Position / _Duration) : 0f;
    }

    public void SetSeekBarValue(float value)
    {
        if (_Duration <= 0)
            return;
        _Position = Mathf.Clamp01(value) * _Duration;
        if (_State == State.Playing)
            _Clock.Restart();
        else if (_State == State.Ended)
            _State = State.Paused;
    }

    double Position
    {
        get { return _State == State.Playing ? System.Math.Min(_Duration, _Position + _Clock.Elapsed.TotalMilliseconds) : _Position; }
    }

    void Update()
    {
        if (_State == State.Opening)
        {
            int length;
            if (m_strFileName != null && Media.TryGetValue(m_strFileName, out length))
            {
                _Duration = length;
                _State = State.Ready;
                if (OnReady != null) OnReady();
            }
            else
            {
                _State = State.Failed;
                if (OnVideoError != null) OnVideoError(MEDIAPLAYER_ERROR.MEDIAPLAYER_ERROR_IO, MEDIAPLAYER_ERROR.MEDIAPLAYER_ERROR_UNKNOWN);
            }
        }
        else if (_State == State.Playing && Position >= _Duration)
        {
            _Position = _Duration;
            _Clock.Reset();
            _State = State.Ended;
            if (OnEnd != null) OnEnd();
        }
    }
}
