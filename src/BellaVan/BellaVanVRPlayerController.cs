/*
 * Plays a video on its object. Awake creates the movie texture engine, the seek bar, and separate
 * flat-screen, sphere and end-card objects, and routes the engine's ready, end and error delegates
 * to handlers that raise them again as this class's events. InternalLoadAndPlay aims the engine at
 * the sphere or the flat screen and loads the URL; Play starts playback as a separate call. In ad
 * mode, PlayAd keeps a skip time and an end card, and Update lets a press stop the ad after the
 * skip time. Either kind of ad end, natural or skipped, then shows the end card, whose press opens
 * its action URL, or raises OnUnloaded.
 */
using System.Collections;
using UnityEngine;

namespace BellaVan {
    /// <summary>
    /// The player on its object: a movie texture engine that shows the video on a flat screen or
    /// a sphere, a seek bar along the bottom of the screen, and in ad mode the skip and the end card.
    /// </summary>
    public class BellaVanVRPlayerController : MonoBehaviour {
        public delegate void ClickAction();
        public delegate void PositionAction(float currentVideoPosition, int videoDuration);
        public delegate void ErrorAction(int errorCode, string errorMessage);

        public event ClickAction OnBackClicked;
        public event ClickAction OnVideoReady;
        public event ClickAction OnVideoEnd;
        public event ClickAction OnUnloaded;
        public event ClickAction OnCardboardModeChanged;
        public event ErrorAction OnError;
        public event PositionAction OnVideoPositionUpdated;

        public bool AdMode = false;

        private const float seekBarHeight = 40;

        private IMovieTextureEngine movieTextureEngine;
        private SeekBar seekBar;
        private GameObject flatScreen;
        private GameObject sphere;
        private bool cardboardEnabled;

        /// <summary>
        /// Seconds of ad that must play before a press can skip it; 0 turns skipping off.
        /// </summary>
        private int skipTime;
        private AdEndCard endCard;
        /// <summary>
        /// Set when the ad ends or is skipped; the end card is shown only while this is set.
        /// </summary>
        private bool adEnded;
        private GameObject endCardView;
        public string endCardNotificationText;
        public string endCardCtaText;
        public Texture2D endCardImage;

        public bool CardboardEnabled {
            get {
                return cardboardEnabled;
            }
            set {
                // Only a real change raises OnCardboardModeChanged; setting the same value again
                // is silent.
                if (cardboardEnabled != value) {
                    cardboardEnabled = value;
                    if (OnCardboardModeChanged != null) {
                        OnCardboardModeChanged();
                    }
                }
            }
        }

        void Awake() {
            EMTEngine emtEngine = gameObject.AddComponent<EMTEngine>();
            emtEngine.mediaPlayerCtrl = gameObject.AddComponent<EMTMediaPlayerCtrl>();
            movieTextureEngine = emtEngine;
            movieTextureEngine.OnReady = OnEngineReady;
            movieTextureEngine.OnEnd = OnEngineEnd;
            movieTextureEngine.OnVideoError = OnEngineVideoError;

            RectTransform seekBarRect = gameObject.AddComponent<RectTransform>();
            // The rect is centred on its position, so this is a full-width strip 40 pixels high
            // along the bottom edge: at 1920×1080 its centre is (960, 20).
            seekBarRect.position = new Vector3(Screen.width * 0.5f, seekBarHeight * 0.5f, 0);
            seekBarRect.sizeDelta = new Vector2(Screen.width, seekBarHeight);
            seekBar = gameObject.AddComponent<SeekBar>();
            // Seek bar positions reach the engine as percents.
            seekBar.OnSeeked += movieTextureEngine.SeekToPercent;

            flatScreen = new GameObject("FlatScreen");
            sphere = new GameObject("Sphere");
            endCardView = new GameObject("EndCard");
            // The end card stays hidden until RefreshEndCardInformation finds an ended ad that has
            // a card.
            endCardView.SetActive(false);
        }

        /// <summary>
        /// The three views are separate root objects, not children of this one, so they are
        /// destroyed here by hand.
        /// </summary>
        void OnDestroy() {
            GameObject.Destroy(flatScreen);
            GameObject.Destroy(sphere);
            GameObject.Destroy(endCardView);
        }

        void Update() {
            if (movieTextureEngine.GetCurrentState() == IMovieTextureEngineState.PLAYING) {
                if (OnVideoPositionUpdated != null) {
                    // Raised every frame while playing; the position is compared below with
                    // skipTime * 1000, so it is in milliseconds.
                    OnVideoPositionUpdated(movieTextureEngine.GetSeekPosition(), movieTextureEngine.GetDuration());
                }

                // Example: skipTime 5 allows a skip once the position reaches 5000; an earlier
                // press does nothing, and so does any press outside ad mode.
                if (AdMode && skipTime > 0 && movieTextureEngine.GetSeekPosition() >= skipTime * 1000 && Input.GetMouseButtonDown(0)) {
                    movieTextureEngine.Stop();
                    // The handler is called directly so that a skip takes the same path as a
                    // natural end: OnVideoEnd, then the end card or OnUnloaded.
                    OnEngineEnd();
                }
            }
            else if (endCardView.activeSelf && Input.GetMouseButtonDown(0)) {
                // A press on the visible end card hides it, opens the card's action URL and closes
                // the player. This is checked only while the video is not playing.
                endCardView.SetActive(false);
                Application.OpenURL(endCard.cta.action);
                RaiseUnloaded();
            }

            // Escape is the phone's back button.
            if (Input.GetKeyDown(KeyCode.Escape) && OnBackClicked != null) {
                // Raised on each fresh Escape press in any state, after the handling above.
                OnBackClicked();
            }
        }

        public void InternalLoadAndPlay(string url, RenderingType renderingType, bool cardboardEnabled) {
            CardboardEnabled = cardboardEnabled;
            // Ads cannot be seeked; other content can.
            seekBar.Seekable = !AdMode;
            // One target only: the sphere for Video360, the flat screen for anything else.
            movieTextureEngine.SetTargetMaterials(new GameObject[] { renderingType == RenderingType.Video360 ? sphere : flatScreen });
            // Loading does not start playback; Play is a separate call.
            movieTextureEngine.Load(url);
        }

        public void Play() {
            movieTextureEngine.Play();
        }

        public void ReleaseCameraTexture() {
            movieTextureEngine.Unload();
        }

        /// <summary>
        /// Readies the player for an ad space's ad: no end card and nothing to skip until PlayAd.
        /// </summary>
        public void LoadAd(int adSpaceId) {
            // Clears the previous ad's skip time and card so they cannot carry over. With adEnded
            // false, the refresh below hides the end card.
            skipTime = 0;
            endCard = null;
            adEnded = false;
            RefreshEndCardInformation();
        }

        /// <summary>
        /// A press skips the ad once skipTime seconds of it have played, when skipTime is above 0.
        /// </summary>
        public void PlayAd(string url, RenderingType renderingType, int skipTime, AdEndCard endCard, bool cardboardEnabled) {
            // AdMode is not set here; the caller sets it, and without it neither the skip nor the
            // end card applies.
            this.skipTime = skipTime;
            this.endCard = endCard;
            InternalLoadAndPlay(url, renderingType, cardboardEnabled);
        }

        /// <summary>
        /// Shows the end card once the ad has ended, and hides it while there is nothing to show.
        /// </summary>
        public void RefreshEndCardInformation() {
            bool show = adEnded && endCard != null;
            endCardView.SetActive(show);
            if (show) {
                // The texts are copied into the public fields on each refresh that shows the card.
                endCardNotificationText = endCard.notificationText;
                endCardCtaText = endCard.cta.text;
                // An empty img skips the fetch and leaves endCardImage as it was.
                if (endCard.img != "") {
                    StartCoroutine(LoadEndCardImage(endCard.img));
                }
            }
        }

        private IEnumerator LoadEndCardImage(string url) {
            var request = new WWW(url);
            yield return request;
            // On a failed fetch endCardImage keeps its previous value.
            if (request.error == null) {
                endCardImage = request.texture;
            }
        }

        private void OnEngineReady() {
            if (OnVideoReady != null) {
                OnVideoReady();
            }
        }

        /// <summary>
        /// An ad's end, or its skip, shows its end card; without one the player closes.
        /// </summary>
        private void OnEngineEnd() {
            // OnVideoEnd is raised before the ad handling, outside ad mode as well; outside ad
            // mode nothing else follows.
            if (OnVideoEnd != null) {
                OnVideoEnd();
            }

            if (AdMode) {
                adEnded = true;
                if (endCard != null) {
                    RefreshEndCardInformation();
                } else {
                    RaiseUnloaded();
                }
            }
        }

        private void OnEngineVideoError(IMovieTextureEngineError errorCode, IMovieTextureEngineError errorCodeExtra) {
            if (OnError != null) {
                // errorCodeExtra is dropped. The number is the enum's position: MEDIA_ERROR_IO
                // gives 1 with the message "MEDIA_ERROR_IO".
                OnError((int)errorCode, errorCode.ToString());
            }
        }

        private void RaiseUnloaded() {
            if (OnUnloaded != null) {
                OnUnloaded();
            }
        }
    }
}
