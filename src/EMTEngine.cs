/*
 * Adapts EMTMediaPlayerCtrl to the IMovieTextureEngine base class. Playback calls go straight to
 * the controller, its states and error codes are mapped onto the engine's enums, and its events
 * are raised again through the base class's OnReady, OnEnd, OnVideoError and
 * OnVideoFirstFrameReady. mediaPlayerCtrl must be assigned before Start runs. The volume is cached
 * so GetVolume returns the last value set and it can be applied again whenever the player reports
 * READY.
 */
using UnityEngine;

public class EMTEngine : IMovieTextureEngine {

	public EMTMediaPlayerCtrl mediaPlayerCtrl;
	private float _volumePercent;

	// Use this for initialization
	void Start () {
		// Subscribes once when Start runs; this class never unsubscribes these handlers.
		mediaPlayerCtrl.OnReady += OnMediaPlayerCtrlReady;
		mediaPlayerCtrl.OnEnd += OnMediaPlayerCtrlEnd;
		mediaPlayerCtrl.OnVideoError += OnMediaPlayerCtrlVideoError;
		mediaPlayerCtrl.OnVideoFirstFrameReady += OnMediaPlayerCtrlVideoFirstFrameReady;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public override void SetTargetMaterials(GameObject[] targetMaterials){
		mediaPlayerCtrl.m_TargetMaterial = targetMaterials;
	}

	public override void Load(string strFileName){
		mediaPlayerCtrl.Load(strFileName);
	}
	
	public override void Play(){
		mediaPlayerCtrl.Play();
	}

	public override void Pause(){
		mediaPlayerCtrl.Pause();
	}

	public override void Stop(){
		mediaPlayerCtrl.Stop();
	}

	public override void Unload(){
		mediaPlayerCtrl.UnLoad ();
		// Clears the stored file name so the controller no longer holds the unloaded file's name.
		mediaPlayerCtrl.m_strFileName = "";
	}

	public override void SeekToPercent(float positionPercent){
		// Turns a 0 to 100 percentage into a position in the same units as GetDuration; 25 percent
		// of a duration of 80000 seeks to 20000.
		mediaPlayerCtrl.SeekTo (Mathf.RoundToInt(positionPercent * GetDuration () / 100.0f));
	}

	public override void SetVolume(float volumePercent){
		_volumePercent = volumePercent;
		mediaPlayerCtrl.SetVolume (_volumePercent);
	}

	public override float GetVolume(){
		return _volumePercent;
	}

	public override Texture2D GetVideoTexture(){
		return mediaPlayerCtrl.GetVideoTexture ();
	}

	public override int GetSeekPosition(){
		return mediaPlayerCtrl.GetSeekPosition ();
	}
	
	public override int GetDuration(){
		return mediaPlayerCtrl.GetDuration ();
	}
	
	public override IMovieTextureEngineState GetCurrentState(){
		switch (mediaPlayerCtrl.GetCurrentState ()) {
			case EMTMediaPlayerCtrl.MEDIAPLAYER_STATE.NOT_READY:
				return IMovieTextureEngineState.NOT_READY;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_STATE.READY:
				// Each poll that sees READY pushes the cached volume again, so a volume set
				// earlier is applied to the ready player.
				mediaPlayerCtrl.SetVolume(_volumePercent);
				return IMovieTextureEngineState.READY;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_STATE.END:
				return IMovieTextureEngineState.END;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING:
				return IMovieTextureEngineState.PLAYING;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED:
				return IMovieTextureEngineState.PAUSED;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_STATE.STOPPED:
				return IMovieTextureEngineState.STOPPED;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_STATE.ERROR:
				return IMovieTextureEngineState.ERROR;
			// Any state not listed above is reported as NOT_READY.
			default :
				return IMovieTextureEngineState.NOT_READY;
		}
	}

	//--------------------------------------
	void OnMediaPlayerCtrlReady(){
		// The base events may have no subscribers, so each forwarder checks for null before
		// raising.
		if (OnReady != null) {
			OnReady();
		} 
	}

	void OnMediaPlayerCtrlEnd(){
		if (OnEnd != null) {
			OnEnd();
		}
	}

	void OnMediaPlayerCtrlVideoError(EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR errorCode, EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR errorCodeExtra){
		if (OnVideoError != null) {
			// Both the main code and the extra code are mapped separately with the same
			// conversion.
			OnVideoError(convertToMovieTextureEngineError(errorCode), convertToMovieTextureEngineError(errorCodeExtra));
		}
	} 

	void OnMediaPlayerCtrlVideoFirstFrameReady(){
		if (OnVideoFirstFrameReady != null) {
			OnVideoFirstFrameReady ();
		}
	}

	IMovieTextureEngineError convertToMovieTextureEngineError(EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR errorCode){
		switch (errorCode) {
			case EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK:
				return IMovieTextureEngineError.MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_IO:
				return IMovieTextureEngineError.MEDIA_ERROR_IO;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_MALFORMED:
				return IMovieTextureEngineError.MEDIA_ERROR_MALFORMED;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_TIMED_OUT:
				return IMovieTextureEngineError.MEDIA_ERROR_TIMED_OUT;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_UNSUPPORTED:
				return IMovieTextureEngineError.MEDIA_ERROR_UNSUPPORTED;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_SERVER_DIED:
				return IMovieTextureEngineError.MEDIA_ERROR_SERVER_DIED;
			// Any code not listed above becomes MEDIA_ERROR_UNKNOWN.
			default:
				return IMovieTextureEngineError.MEDIA_ERROR_UNKNOWN;

		}
	}
}
