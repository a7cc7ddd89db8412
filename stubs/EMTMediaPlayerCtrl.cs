// Stand-in for the native video player EMTMediaPlayerCtrl, which can't run here: it fetches the file,
// reads the duration from the MP4 header (the mvhd box) and plays on the engine's clock. Nothing is
// decoded; the video texture is blank. Events are raised from Update, never inside Load.
using System;
using System.Buffers.Binary;
using System.Text;
using UnityEngine;

public class EMTMediaPlayerCtrl : MonoBehaviour {
    public enum MEDIAPLAYER_STATE { NOT_READY, READY, END, PLAYING, PAUSED, STOPPED, ERROR }

    public enum MEDIAPLAYER_ERROR {
        MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK = 200,
        MEDIA_ERROR_IO = -1004,
        MEDIA_ERROR_MALFORMED = -1007,
        MEDIA_ERROR_TIMED_OUT = -110,
        MEDIA_ERROR_UNSUPPORTED = -1010,
        MEDIA_ERROR_SERVER_DIED = 100,
        MEDIA_ERROR_UNKNOWN = 1
    }

    public GameObject[] m_TargetMaterial;
    public string m_strFileName;

    public Action OnReady;
    public Action OnEnd;
    public Action<MEDIAPLAYER_ERROR, MEDIAPLAYER_ERROR> OnVideoError;
    public Action OnVideoFirstFrameReady;

    MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
    WWW loading;
    Texture2D texture;
    int duration;
    float position;
    bool firstFrameShown;
    float volume;

    public void Load(string strFileName) {
        UnLoad();
        m_strFileName = strFileName;
        loading = new WWW(strFileName);
    }

    void Update() {
        if (loading != null && loading.isDone) {
            var request = loading;
            loading = null;
            duration = request.error == null ? ReadDuration(request.bytes, 0, request.bytes.Length) : -1;
            if (duration < 0) {
                state = MEDIAPLAYER_STATE.ERROR;
                var error = request.error == null ? MEDIAPLAYER_ERROR.MEDIA_ERROR_MALFORMED : MEDIAPLAYER_ERROR.MEDIA_ERROR_IO;
                if (OnVideoError != null) OnVideoError(error, MEDIAPLAYER_ERROR.MEDIA_ERROR_UNKNOWN);
            } else {
                texture = new Texture2D(2, 2);
                state = MEDIAPLAYER_STATE.READY;
                if (OnReady != null) OnReady();
            }
        }
        if (state == MEDIAPLAYER_STATE.PLAYING) {
            if (!firstFrameShown) {
                firstFrameShown = true;
                if (OnVideoFirstFrameReady != null) OnVideoFirstFrameReady();
            }
            position = Math.Min(duration, position + Time.deltaTime * 1000);
            if (position >= duration) {
                state = MEDIAPLAYER_STATE.END;
                if (OnEnd != null) OnEnd();
            }
        }
    }

    /// <summary>The duration in milliseconds from the mvhd box inside moov, or -1 when there is none.</summary>
    static int ReadDuration(byte[] data, int start, int end) {
        for (int i = start; i + 8 <= end;) {
            long size = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(i));
            string type = Encoding.ASCII.GetString(data, i + 4, 4);
            if (size < 8 || i + size > end) {
                break;
            }
            if (type == "moov") {
                return ReadDuration(data, i + 8, i + (int)size);
            }
            if (type == "mvhd") {
                bool wide = data[i + 8] == 1;
                int at = i + 12 + (wide ? 16 : 8);
                long timescale = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(at));
                long units = wide ? (long)BinaryPrimitives.ReadUInt64BigEndian(data.AsSpan(at + 4)) : BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(at + 4));
                return timescale == 0 ? -1 : (int)(units * 1000 / timescale);
            }
            i += (int)size;
        }
        return -1;
    }

    public void Play() {
        if (texture != null) state = MEDIAPLAYER_STATE.PLAYING;
    }

    public void Pause() {
        if (state == MEDIAPLAYER_STATE.PLAYING) state = MEDIAPLAYER_STATE.PAUSED;
    }

    public void Stop() {
        if (texture != null) state = MEDIAPLAYER_STATE.STOPPED;
        position = 0;
    }

    public void SeekTo(int iSeek) {
        position = Math.Max(0, Math.Min(duration, iSeek));
    }

    public void SetVolume(float fVolume) {
        volume = fVolume;
    }

    public void UnLoad() {
        loading = null;
        texture = null;
        state = MEDIAPLAYER_STATE.NOT_READY;
        duration = 0;
        position = 0;
        firstFrameShown = false;
    }

    public Texture2D GetVideoTexture() => texture;
    public int GetSeekPosition() => (int)position;
    public int GetDuration() => duration;
    public MEDIAPLAYER_STATE GetCurrentState() => state;
}
