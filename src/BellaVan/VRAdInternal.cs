/*
 * Loads an ad space's ad. Load starts a coroutine on a throwaway object that fetches the ad
 * space's description with the device's IFA and the bundle id, and parses it into adContent. When
 * the media has a URL but no content id, the VAST controller runs before OnLoaded is raised; a
 * failed request raises OnError with code 0 instead. requestTrackImpression reports an impression
 * to the service and, while VAST is running, asks the VAST controller for its impression track
 * once.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BellaVan {
    /// <summary>
    /// Fetches an ad space's ad description, resolves its VAST URL when it has one, and sends the
    /// ad's impression.
    /// </summary>
    internal class VRAdInternal {
        public delegate void LoadedAction();
        public delegate void ErrorAction(int errorCode, string errorMessage);

        public event LoadedAction OnLoaded;
        public event ErrorAction OnError;

        public VastController vastController = new VastController();
        public AdContent adContent;
        public bool isAlreadyRequestTrackImpression = false;
        private int adSpaceId;

        public void Load(int adSpaceIdParam) {
            adSpaceId = adSpaceIdParam;
            // This class is not a MonoBehaviour, so a new object carries the coroutine; each
            // branch of LoadCoroutine destroys it when done.
            EmptyScript emptyObj = new GameObject().AddComponent<EmptyScript>();
            emptyObj.StartCoroutine(LoadCoroutine(emptyObj));
        }

        private IEnumerator LoadCoroutine(EmptyScript emptyObj) {
            // Example: adSpaceId 7 requests ServiceBaseUrl + "ad/7?ifa=…&bundleId=…", with both
            // values escaped.
            var request = new WWW(VRPlayerCommon.ServiceBaseUrl + "ad/" + adSpaceId
                + "?ifa=" + Uri.EscapeDataString(DeviceUtils.GetIFA())
                + "&bundleId=" + Uri.EscapeDataString(ApplicationHelpers.GetBundleID()));
            yield return request;

            if (request.error != null) {
                GameObject.Destroy(emptyObj.gameObject);
                if (OnError != null) {
                    OnError(0, request.error);
                }
                yield break;
            }

            adContent = new AdContent(request.text);

            // A VAST URL without a content id is resolved before the ad counts as loaded.
            if (!string.IsNullOrEmpty(adContent.media.url) && adContent.media.contentId == 0) {
                // The host object must live until this callback, since its coroutines stop once it
                // is destroyed. The callback's string argument is ignored.
                emptyObj.StartCoroutine(vastController.Start(adContent.media.url, (string str) => {
                    GameObject.Destroy(emptyObj.gameObject);
                    RaiseLoaded();
                }));
            } else {
                GameObject.Destroy(emptyObj.gameObject);
                RaiseLoaded();
            }
        }

        private void RaiseLoaded() {
            if (OnLoaded != null) {
                OnLoaded();
            }
        }

        public void requestTrackImpression(string type, string source) {
            isAlreadyRequestTrackImpression = true;
            // Nothing waits on or reads this request. Example: adSpaceId 7, type "Direct" and
            // source "x" give "impression?adSpaceId=7&type=Direct&source=x".
            new WWW(VRPlayerCommon.ServiceBaseUrl + "impression?adSpaceId=" + adSpaceId
                + "&type=" + Uri.EscapeDataString(type) + "&source=" + Uri.EscapeDataString(source));

            // The VAST impression is requested at most once per controller, and only while VAST is
            // running.
            if (vastController.isRunningVast && !vastController.isAlreadyTrackImpression) {
                vastController.isAlreadyTrackImpression = true;
                vastController.RequestImpressionTrack();
            }
        }
    }
}
