using UnityEngine;

public enum IMovieTextureEngineState {
	NOT_READY,
	READY,
	END,
	PLAYING,
	PAUSED,
	STOPPED,
	ERROR
}

public enum IMovieTextureEngineError {
	MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK,
	MEDIA_ERROR_IO,
	MEDIA_ERROR_MALFORMED,
	MEDIA_ERROR_TIMED_OUT,
	MEDIA_ERROR_UNSUPPORTED,
	MEDIA_ERROR_SERVER_DIED,
	MEDIA_ERROR_UNKNOWN
}

/// <summary>
/// A video player that renders into a texture; the player controller drives it through these
/// members whatever the native player behind it. The engine raises the delegates itself.
/// </summary>
public abstract class IMovieTextureEngine : MonoBehaviour {
	public delegate void VideoAction();
	public delegate void VideoErrorAction(IMovieTextureEngineError errorCode, IMovieTextureEngineError errorCodeExtra);

	public VideoAction OnReady;
	public VideoAction OnEnd;
	public VideoErrorAction OnVideoError;
	public VideoAction OnVideoFirstFrameReady;

	public abstract void SetTargetMaterials(GameObject[] targetMaterials);
	public abstract void Load(string strFileName);
	public abstract void Play();
	public abstract void Pause();
	public abstract void Stop();
	public abstract void Unload();
	public abstract void SeekToPercent(float positionPercent);
	public abstract void SetVolume(float volumePercent);
	public abstract float GetVolume();
	public abstract Texture2D GetVideoTexture();
	public abstract int GetSeekPosition();
	public abstract int GetDuration();
	public abstract IMovieTextureEngineState GetCurrentState();
}
