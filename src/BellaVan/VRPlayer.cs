/*
 * Plays a content video in the player prefab, with an optional ad first. Without an ad space,
 * LoadAndPlay requests the content URL and creates the controller at once. With one, it starts a
 * VRAd and waits in OnAdStatusChanged, loading the content only after the ad completes or fails.
 * OnBellaVanVRPlayerLoaded picks a quality URL, creates the controller if none exists yet, and
 * hands it the URL and cardboard mode. Unload records the controller's cardboard mode and tears
 * everything down.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BellaVan {
    public class VRPlayer: VRPlayerCommon {
        public delegate void ClickAction();
        
        private BellaVanVRPlayerController bellavanVRPlayerController = null;
        private VRAd vrAd = null;
        private VRPlayerInternal bellavanVRPlayerInternal;
        /// <summary>
        /// Used only by the ad-space overload, which loads this id later from OnAdStatusChanged.
        /// </summary>
        private int contentIdToPlay;
        /// <summary>
        /// Starts as the caller's choice; after a completed ad it holds the mode the ad ended in.
        /// </summary>
        private bool cardboardModeToPlay;
        /// <summary>
        /// Limits each ad run to a single content load.
        /// </summary>
        private bool isloadvideo = false;

        public event ClickAction OnVideoReady;
        public event ClickAction OnVideoEnd;
        public event ClickAction OnUnloaded;

        /// <summary>
        /// Starts the content request and builds the controller right away; the URL reaches the
        /// controller in OnBellaVanVRPlayerLoaded.
        /// </summary>
        public void LoadAndPlay(int contentId, bool cardboardEnabled = true) {
            if (bellavanVRPlayerController != null) {
                Unload();
            }

            cardboardModeToPlay = cardboardEnabled;

            bellavanVRPlayerInternal = new VRPlayerInternal();
            bellavanVRPlayerInternal.OnLoaded += OnBellaVanVRPlayerLoaded;
            bellavanVRPlayerInternal.OnError += OnBellaVanVRPlayerError;
            bellavanVRPlayerInternal.Load(contentId);

            saveStates();

            bellavanVRPlayerController = createPrefab();
            bellavanVRPlayerController.OnBackClicked += OnBellaVanVRPlayerBackClicked;
            bellavanVRPlayerController.OnVideoReady += OnBellaVanVRPlayerVideoReady;
            bellavanVRPlayerController.OnVideoEnd += OnBellaVanVRPlayerVideoEnd;
            bellavanVRPlayerController.OnUnloaded += OnBellaVanVRPlayerPlayerUnloaded;
            bellavanVRPlayerController.OnError += OnBellaVanVRPlayerError;
            bellavanVRPlayerController.OnVideoPositionUpdated += OnBellaVanVRPlayerVideoPositionUpdated;
        }

        /// <summary>
        /// No controller is made here. The ad plays in its own prefab first, and
        /// OnBellaVanVRPlayerLoaded builds this player's controller when the content URL arrives.
        /// </summary>
        public void LoadAndPlay(int contentId, int adSpaceId, bool cardboardEnabled = true) {
            if (bellavanVRPlayerController != null) {
                Unload();
            }

            contentIdToPlay = contentId;
            cardboardModeToPlay = cardboardEnabled;
            isloadvideo = false;

            bellavanVRPlayerInternal = new VRPlayerInternal();
            bellavanVRPlayerInternal.OnLoaded += OnBellaVanVRPlayerLoaded;
            bellavanVRPlayerInternal.OnError += OnBellaVanVRPlayerError;

            // Any earlier ad is unloaded before a new one is created for this run.
            if(vrAd != null) {
                vrAd.Unload();
                vrAd = null;
            }

            vrAd = new VRAd(adSpaceId);
            vrAd.AdStatusChanged += OnAdStatusChanged;
            vrAd.LoadAd();
        }

        private void OnBellaVanVRPlayerLoaded() {
            Logger.DebugLog("VRAd", "OnBellaVanVRPlayerLoaded");

            string mediaURLToPlay;

            if (bellavanVRPlayerInternal.GetVideoUrlFromVideoQuality(VideoQualityType.Quality1080P) != null
            && ((Screen.width >= 1080 && Screen.height >= 1080)
            || (Application.platform == RuntimePlatform.IPhonePlayer && Screen.width > 720 && Screen.height > 720))) { //high quality need mobile cpu to decode if they are high quality
                mediaURLToPlay = bellavanVRPlayerInternal.GetVideoUrlFromVideoQuality(VideoQualityType.Quality1080P);
            }
            else {
                mediaURLToPlay = bellavanVRPlayerInternal.GetVideoUrlFromVideoQuality(VideoQualityType.Quality720P);

                if (mediaURLToPlay == null) {
                    mediaURLToPlay = bellavanVRPlayerInternal.GetVideoUrlFromVideoQuality(VideoQualityType.Quality480P);
                }

                if (mediaURLToPlay == null) {
                    mediaURLToPlay = "";
                }
            }

            Logger.DebugLog("VRAd", ">>> " + bellavanVRPlayerInternal.mediaRenderingType);
            Logger.DebugLog("VRAd", ">>> " + bellavanVRPlayerController);
            Logger.DebugLog("VRAd", "contentIdToPlay >>> " + contentIdToPlay);
            // This is null on the ad path, where LoadAndPlay made no controller; on the direct
            // path, the controller from LoadAndPlay is reused.
            if (bellavanVRPlayerController == null) {
                saveStates();

                bellavanVRPlayerController = createPrefab();
                bellavanVRPlayerController.OnBackClicked += OnBellaVanVRPlayerBackClicked;
                bellavanVRPlayerController.OnVideoReady += OnBellaVanVRPlayerVideoReady;
                bellavanVRPlayerController.OnVideoEnd += OnBellaVanVRPlayerVideoEnd;
                bellavanVRPlayerController.OnUnloaded += OnBellaVanVRPlayerPlayerUnloaded;
                bellavanVRPlayerController.OnError += OnBellaVanVRPlayerError;
                bellavanVRPlayerController.OnVideoPositionUpdated += OnBellaVanVRPlayerVideoPositionUpdated;
            }

            // By this point cardboardModeToPlay may hold the ad's final mode instead of the one
            // passed to LoadAndPlay.
            bellavanVRPlayerController.InternalLoadAndPlay(mediaURLToPlay, bellavanVRPlayerInternal.mediaRenderingType, cardboardModeToPlay);
        }

        private void OnBellaVanVRPlayerVideoPositionUpdated(float currentVideoPosition, int videoDuration) {
            // Content playback only logs its position; no tracking is done here.
            Logger.DebugLog("VRAd", "VRPlayer: currentVideoPositionX --> " + currentVideoPosition+ " | videoDuration --> " + videoDuration);
        }

        /// <summary>
        /// Shows the ad as soon as it is ready, and loads the content only on its first Completed
        /// or Failed state; a failed ad leaves the cardboard mode as it was asked for.
        /// </summary>
        private void OnAdStatusChanged() {
            if(vrAd.IsReady() == true) {
                // Shows the ad with the mode asked for at LoadAndPlay.
                vrAd.Show(cardboardModeToPlay);
            }

            if (vrAd.IsCompleted() == true || vrAd.IsFailed() == true) {
                // isloadvideo is reset by each LoadAndPlay, so within one run a later ad state
                // does not load the content again.
                if(isloadvideo == false) {
                    isloadvideo = true;
                    if (vrAd.IsCompleted() == true) {
                        // VRAd copies the player's mode before raising Completed, so this reads
                        // the mode the ad ended in.
                        cardboardModeToPlay = vrAd.CardboardEnabled;
                    }
                    // Leads to OnBellaVanVRPlayerLoaded, which builds the controller and starts
                    // the content.
                    bellavanVRPlayerInternal.Load(contentIdToPlay);
                }
            }
        }

        public void Unload() {
            if(bellavanVRPlayerController != null) { 
                // Records the mode the viewer was in before the controller is released.
                cardboardModeToPlay = bellavanVRPlayerController.CardboardEnabled;
            }

            restoreStates();

            // A content URL that answers after the unload must not bring the player back.
            if (bellavanVRPlayerInternal != null) {
                bellavanVRPlayerInternal.OnLoaded -= OnBellaVanVRPlayerLoaded;
                bellavanVRPlayerInternal.OnError -= OnBellaVanVRPlayerError;
            }

            if (bellavanVRPlayerController != null) {
                bellavanVRPlayerController.ReleaseCameraTexture();
                bellavanVRPlayerController = null;
            }

            destroyPrefab();

            // Raised on each call, including when LoadAndPlay clears a previous run.
            if (OnUnloaded != null) {
                OnUnloaded();
            }
        }

        private void OnBellaVanVRPlayerBackClicked() {
            Unload();
        }

        private void OnBellaVanVRPlayerVideoReady() {
            if(OnVideoReady != null) {
                // Listeners hear OnVideoReady before playback starts.
                OnVideoReady();
            }

            bellavanVRPlayerController.Play();
        }

        private void OnBellaVanVRPlayerVideoEnd() {
            // Only notifies listeners; the player stays until a back click, player unload or error
            // reaches Unload.
            if(OnVideoEnd != null) {
                OnVideoEnd();
            }
        }

        private void OnBellaVanVRPlayerPlayerUnloaded() {
            Unload();
        }

        private void OnBellaVanVRPlayerError (int errorCode, string errorMessage) {
            // Errors from both the content loader and the controller end here, and the code and
            // message are not used.
            Unload();
        }
    }
}
