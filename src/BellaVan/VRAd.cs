/*
 * Drives one video ad for an ad space from request to playback. LoadAd clears any earlier run,
 * starts the ad request on VRAdInternal, prepares a VRPlayerInternal for content URL lookups, and
 * creates a hidden player prefab in ad mode. When the ad response arrives,
 * OnBellavanAdNetworkInternalOnAdLoaded chooses between a content id, a VAST URL and a backup ad.
 * The state reaches Ready either in that handler or once the content URL comes back. Show
 * activates the player and starts playback, and position updates drive impression and VAST
 * quartile tracking. The end of the video sets Completed; back clicks, player unloads and errors
 * go through Unload, and errors first set Failed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BellaVan {
    public class VRAd: VRPlayerCommon {
        private BellaVanVRPlayerController bellavanVRPlayerController;
        private int adSpaceId;
        private VRAdInternal bellavanAdNetworkInternal;
        private VRPlayerInternal bellavanVRPlayerInternal;
        /// <summary>
        /// Filled either from the VAST URL or from the quality choice in OnBellaVanVRPlayerLoaded;
        /// Show calls PlayAd only when this is non-null.
        /// </summary>
        private string videoURLToPlay;
        private RenderingType videoRenderingTypeToPlay;
        /// <summary>
        /// Set by setAdSkipTime or setBackupAdSkipTime, and zero whenever the ad is not skippable
        /// or gives no positive skip time.
        /// </summary>
        private int skipTimeToPlay;
        private AdEndCard endCardToPlay;
        /// <summary>
        /// Label sent with the impression request. While it is empty,
        /// OnBellaVanVRPlayerVideoPositionUpdated sends no impression.
        /// </summary>
        private string trackImpressionStr = "";
        private string trackImpressionSourceStr = "";

        /// <summary>
        /// Callers read this through the Is* methods; only ChangeAdStatus also raises
        /// AdStatusChanged when it changes.
        /// </summary>
        public AdState adState = AdState.Idle;

        /// <summary>
        /// Set from the Show argument, then overwritten with the player's mode when the video ends,
        /// so VRPlayer can carry it into the content that follows.
        /// </summary>
        public bool CardboardEnabled; //save cardboard state after video ad shown

        public delegate void ClickAction();
        public delegate void AdStatusChangeAction();

        public event ClickAction OnVideoEnd;
        public event ClickAction OnUnloaded;

        public event AdStatusChangeAction AdStatusChanged;

        /// <summary>
        /// Only stores the ad space id; nothing is requested until LoadAd runs.
        /// </summary>
        public VRAd( int adSpaceIdParam) {
            adSpaceId = adSpaceIdParam;
        }

        public void LoadAd() {
            // A second LoadAd tears down the previous run first, and that teardown also raises
            // OnUnloaded.
            if (bellavanVRPlayerController != null) {
                Unload();
            }

            // Set before any request starts, so a Ready or Failed reached from the callbacks
            // always comes after Loading.
            ChangeAdStatus(AdState.Loading);

            bellavanAdNetworkInternal = new VRAdInternal();
            bellavanAdNetworkInternal.OnLoaded += OnBellavanAdNetworkInternalOnAdLoaded;
            bellavanAdNetworkInternal.OnError += OnBellaVanVRPlayerError;
            bellavanAdNetworkInternal.Load(adSpaceId);

            // Created here but loaded only once the ad response names a content id or a backup ad
            // id.
            bellavanVRPlayerInternal = new VRPlayerInternal();
            bellavanVRPlayerInternal.OnLoaded += OnBellaVanVRPlayerLoaded;
            bellavanVRPlayerInternal.OnError += OnBellaVanVRPlayerError;

            bellavanVRPlayerController = createPrefab();
            // The prefab stays hidden until Show activates it.
            bellavanVRPlayerController.gameObject.SetActive(false);
            bellavanVRPlayerController.AdMode = true;
            bellavanVRPlayerController.OnBackClicked += OnBellaVanVRPlayerBackClicked;
            bellavanVRPlayerController.OnVideoReady += OnBellaVanVRPlayerVideoReady;
            bellavanVRPlayerController.OnVideoEnd += OnBellaVanVRPlayerVideoEnd;
            bellavanVRPlayerController.OnUnloaded += OnBellaVanVRPlayerPlayerUnloaded;
            bellavanVRPlayerController.OnError += OnBellaVanVRPlayerError;
            bellavanVRPlayerController.OnVideoPositionUpdated += OnBellaVanVRPlayerVideoPositionUpdated;
            bellavanVRPlayerController.OnCardboardModeChanged += OnBellaVanVRPlayerCardboardModeChanged;

            Logger.DebugLog("VRAd", "adSpaceId: " + adSpaceId);
            bellavanVRPlayerController.LoadAd(adSpaceId);
        }

        /// <summary>
        /// Raises AdStatusChanged only on a real change, so a repeated state, such as Failed
        /// reported by two error sources, notifies listeners once.
        /// </summary>
        private void ChangeAdStatus(AdState adState) {
            if (this.adState != adState) {
                this.adState = adState;

                if (AdStatusChanged != null) {
                    AdStatusChanged();
                }
            }
        }

        private void OnBellaVanVRPlayerCardboardModeChanged() {
        }

        private void OnBellaVanVRPlayerVideoPositionUpdated(float currentVideoPosition, int videoDuration) {
            Logger.DebugLog("VRAd", "currentVideoPositionX --> " + currentVideoPosition + " | videoDuration --> " + videoDuration);

            VastController vastController = bellavanAdNetworkInternal.vastController;
            // Nothing is tracked until playback reports a positive position and duration.
            if (currentVideoPosition > 0 && videoDuration > 0) {
                // The "already sent" flag lives in VRAdInternal. The request goes out only while
                // that flag is unset and a label has been chosen.
                if (bellavanAdNetworkInternal.isAlreadyRequestTrackImpression != true) {
                    if(trackImpressionStr != "") {
                        bellavanAdNetworkInternal.requestTrackImpression(trackImpressionStr, trackImpressionSourceStr);
                    }
                }

                if(vastController != null) {
                    if(vastController.isRunningVast) {
                        // Each mark fires 500 before its exact point. For videoDuration 30000 the
                        // thresholds are 7000, 14500, 22000 and 29500.
                        int millisecondDiff = 500;

                        // Each mark sets its flag before requesting, so later updates past the
                        // same point do not repeat it. The checks are independent, so one update
                        // that jumps past several points fires all of them, in order.
                        if (currentVideoPosition >= ((videoDuration/4) - millisecondDiff)) {
                            if (vastController.isAlreadyTrackFirstQuartile != true) {
                                vastController.isAlreadyTrackFirstQuartile = true;
                                vastController.RequestFirstQuartileTrack();
                            }
                        }

                        if (currentVideoPosition >= ((videoDuration/2) - millisecondDiff)) {
                            if (vastController.isAlreadyTrackMidpoint != true) {
                                vastController.isAlreadyTrackMidpoint = true;
                                vastController.RequestMidpointTrack();
                            }
                        }

                        // Multiplying before dividing keeps the point exact in integer math: a
                        // duration of 10 gives 30/4 = 7, while (10/4)*3 would give 6.
                        if (currentVideoPosition >= (((videoDuration*3)/4) - millisecondDiff)) {
                            if (vastController.isAlreadyTrackThirdQuartile != true) {
                                vastController.isAlreadyTrackThirdQuartile = true;
                                vastController.RequestThirdQuartileTrack();
                            }
                        }

                        if (currentVideoPosition >= (videoDuration - millisecondDiff)) {
                            if (vastController.isAlreadyTrackComplete != true) {
                                vastController.isAlreadyTrackComplete = true;
                                vastController.RequestCompleteTrack();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Also reached from the error and player-unloaded paths, which leave raising OnUnloaded to
        /// it. The loaders are let go, so a request still pending changes nothing once it answers.
        /// </summary>
        public void Unload() {
            restoreStates();

            // Only the ad loader is null-checked; the player loader's handlers are detached under
            // the same check because LoadAd always creates both together.
            if (bellavanAdNetworkInternal != null) {
                bellavanAdNetworkInternal.OnLoaded -= OnBellavanAdNetworkInternalOnAdLoaded;
                bellavanAdNetworkInternal.OnError -= OnBellaVanVRPlayerError;
                bellavanVRPlayerInternal.OnLoaded -= OnBellaVanVRPlayerLoaded;
                bellavanVRPlayerInternal.OnError -= OnBellaVanVRPlayerError;
            }

            // Dropping the reference makes a later LoadAd see null and skip its own Unload call.
            if (bellavanVRPlayerController != null) {
                bellavanVRPlayerController.ReleaseCameraTexture();
                bellavanVRPlayerController = null;
            }
            destroyPrefab();

            // Raised on every Unload, including the one LoadAd runs to clear an earlier run.
            if (OnUnloaded != null) {
                OnUnloaded();
            }
        }

        public void Show() {
            // Defaults to cardboard mode on.
            Show(true);
        }

        /// <summary>
        /// Uses the controller directly, so LoadAd must have run. If no video URL has been chosen
        /// yet, the player is shown but nothing plays.
        /// </summary>
        public void Show(bool cardboardEnabled) {
            ChangeAdStatus(AdState.Showing);

            CardboardEnabled = cardboardEnabled;
            saveStates();
            bellavanVRPlayerController.gameObject.SetActive(true);
            bellavanVRPlayerController.RefreshEndCardInformation();

            if (videoURLToPlay != null) {
                // endCardToPlay may be null when the response had no end card.
                bellavanVRPlayerController.PlayAd(videoURLToPlay, videoRenderingTypeToPlay, skipTimeToPlay, endCardToPlay, cardboardEnabled);
            }
        }

        /// <summary>
        /// Picks what to play by ad type: a content id goes through VRPlayerInternal and reaches
        /// Ready in OnBellaVanVRPlayerLoaded, a VAST URL is playable at once and sets Ready here.
        /// </summary>
        private void OnBellavanAdNetworkInternalOnAdLoaded() {
            Logger.DebugLog("VRAd", "OnBellavanAdNetworkInternalOnAdLoaded");

            AdContent adContent = bellavanAdNetworkInternal.adContent;

            // The primary ad's skip time and end card are set first; the backup-ad branch
            // overwrites both.
            setAdSkipTime();
            endCardToPlay = adContent.endCard;

            // An Unsupported type matches no case, so the state stays Loading and nothing else
            // happens.
            switch (adContent.type) {
                // Direct leaves trackImpressionSourceStr as it was and goes straight to the
                // content lookup.
                case AdImpressionType.Direct:
                    trackImpressionStr = "Direct";
                    bellavanVRPlayerInternal.Load(adContent.media.contentId);
                    break;

                case AdImpressionType.BellavanAdNetwork:
                    // A null or empty source both end up as an empty string.
                    string mediaSource = "";
                    if (adContent.media.source != null &&
                        adContent.media.source != "") {
                        mediaSource = adContent.media.source;
                    }

                    // Within the network case the order is content id, then VAST URL, then backup
                    // ad id. If none applies, the state stays Loading.
                    if (adContent.media.contentId != 0) {
                        Logger.DebugLog("VRAd", "adContent.media.contentId => " + adContent.media.contentId);
                        trackImpressionStr = "Bellavan";
                        trackImpressionSourceStr = mediaSource;
                        bellavanVRPlayerInternal.Load(adContent.media.contentId);
                    }
                    else if (bellavanAdNetworkInternal.vastController.videoUrl != null) {
                        Logger.DebugLog("VRAd", "vastController.videoUrl => " + bellavanAdNetworkInternal.vastController.videoUrl);
                        trackImpressionStr = "Bellavan";
                        trackImpressionSourceStr = mediaSource;
                        // Turns on quartile tracking in OnBellaVanVRPlayerVideoPositionUpdated,
                        // which only applies to VAST media.
                        bellavanAdNetworkInternal.vastController.isRunningVast = true;
                        videoURLToPlay = bellavanAdNetworkInternal.vastController.videoUrl;
                        // VAST media is always played as 2D video, whatever the content would
                        // otherwise use.
                        videoRenderingTypeToPlay = RenderingType.Video2D;

                        ChangeAdStatus(AdState.Ready);
                    }
                    else if (adContent.backupAdId != 0) {
                        Logger.DebugLog("VRAd", "adContent.backupAdId => " + adContent.backupAdId);
                        trackImpressionStr = "BackupAd";
                        // The backup ad uses its own skip settings and end card in place of the
                        // primary ones.
                        setBackupAdSkipTime();
                        endCardToPlay = adContent.backupAdEndCard;
                        bellavanVRPlayerInternal.Load(adContent.backupAdId);
                    }
                    break;

                // Passback tries only the content id and the VAST URL. It has no backup fallback
                // and leaves trackImpressionSourceStr unchanged.
                case AdImpressionType.Passback:
                    if (adContent.media.contentId != 0) {
                        Logger.DebugLog("VRAd", "adContent.media.contentId => " + adContent.media.contentId);
                        trackImpressionStr = "Passback";
                        bellavanVRPlayerInternal.Load(adContent.media.contentId);
                    }
                    else if (bellavanAdNetworkInternal.vastController.videoUrl != null) {
                        Logger.DebugLog("VRAd", "vastController.videoUrl => " + bellavanAdNetworkInternal.vastController.videoUrl);
                        trackImpressionStr = "Passback";
                        bellavanAdNetworkInternal.vastController.isRunningVast = true;
                        videoURLToPlay = bellavanAdNetworkInternal.vastController.videoUrl;
                        videoRenderingTypeToPlay = RenderingType.Video2D;

                        ChangeAdStatus(AdState.Ready);
                    }

                    break;
            }
        }

        /// <summary>
        /// Folds the skippable flag and the skip time into one number. Skippable with skipTime 5
        /// gives 5, skippable with 0 or -3 gives 0, and not skippable with 5 gives 0.
        /// </summary>
        private void setAdSkipTime() {
            AdContent adContent = bellavanAdNetworkInternal.adContent;

            if (adContent.skippable == true) {
                if (adContent.skipTime > 0) {
                    skipTimeToPlay = adContent.skipTime;
                } else {
                    skipTimeToPlay = 0;
                }
            } else {
                skipTimeToPlay = 0;
            }
        }

        /// <summary>
        /// Applies the same rule to the backup ad's fields.
        /// </summary>
        private void setBackupAdSkipTime() {
            AdContent adContent = bellavanAdNetworkInternal.adContent;

            if (adContent.backupAdSkippable == true) {
                if (adContent.backupAdSkipTime > 0) {
                    skipTimeToPlay = adContent.backupAdSkipTime;
                } else {
                    skipTimeToPlay = 0;
                }
            } else {
                skipTimeToPlay = 0;
            }
        }

        /// <summary>
        /// Picks 1080p only when it exists and the screen is at least 1080 on both sides, or on
        /// iPhone larger than 720 on both sides. Otherwise it falls back to 720p, then 480p, then
        /// an empty string. A 1280x720 Android screen gets 720p; a 750x1334 iPhone gets 1080p.
        /// </summary>
        private void OnBellaVanVRPlayerLoaded() {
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
                    // An empty string rather than null means Show still calls PlayAd, passing an
                    // empty URL.
                    mediaURLToPlay = "";
                }
            }

            videoURLToPlay = mediaURLToPlay;
            // Uses the content's own rendering type, unlike the fixed 2D of VAST media.
            videoRenderingTypeToPlay = bellavanVRPlayerInternal.mediaRenderingType;

            ChangeAdStatus(AdState.Ready);
        }

        private void OnBellaVanVRPlayerBackClicked() {
            Unload();
        }

        private void OnBellaVanVRPlayerVideoReady() {
            // Playback starts as soon as the controller reports the video ready.
            bellavanVRPlayerController.Play();
        }

        private void OnBellaVanVRPlayerVideoEnd() {
            // Copied before the state changes, so AdStatusChanged listeners that read
            // CardboardEnabled get the mode the player ended in.
            CardboardEnabled = bellavanVRPlayerController.CardboardEnabled;

            // The player is not unloaded here; it stays until a back click, player unload or error
            // reaches Unload.
            ChangeAdStatus(AdState.Completed);

            if(OnVideoEnd != null) {
                OnVideoEnd();
            }
        }

        private void OnBellaVanVRPlayerPlayerUnloaded() {
            Unload();
        }

        private void OnBellaVanVRPlayerError (int errorCode, string errorMessage) {
            // Failed is set before Unload, so listeners see Failed and then OnUnloaded. Errors
            // from the ad loader, the content loader and the controller all end here, and the code
            // and message are not used.
            ChangeAdStatus(AdState.Failed);

            Unload();
        }

        public bool IsLoading () {
            return adState == AdState.Loading;
        }

        public bool IsReady () {
            return adState == AdState.Ready;
        }

        public bool IsShowing () {
            return adState == AdState.Showing;
        }

        public bool IsCompleted () {
            return adState == AdState.Completed;
        }

        public bool IsFailed () {
            return adState == AdState.Failed;
        }
    }
}
