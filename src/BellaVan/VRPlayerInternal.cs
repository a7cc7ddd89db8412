/*
 * Loads a content's description. Load fetches content/{id} from the service on a coroutine hosted
 * by a throwaway object. It keeps the rendering type and the urls node, then raises OnLoaded, or
 * OnError with code 0 when the request fails. GetVideoUrlFromVideoQuality reads from that node, so
 * it needs a completed load.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;

namespace BellaVan {
    /// <summary>
    /// Fetches a content's description from the service: its rendering type and a URL per quality.
    /// </summary>
    internal class VRPlayerInternal {
        public delegate void LoadedAction();
        public delegate void ErrorAction(int errorCode, string errorMessage);

        public event LoadedAction OnLoaded;
        public event ErrorAction OnError;

        public RenderingType mediaRenderingType;
        private JSONNode urls;

        public void Load(int contentId) {
            EmptyScript emptyObj = new GameObject().AddComponent<EmptyScript>();
            emptyObj.StartCoroutine(LoadCoroutine(contentId, emptyObj));
        }

        private IEnumerator LoadCoroutine(int contentId, EmptyScript emptyObj) {
            var request = new WWW(VRPlayerCommon.ServiceBaseUrl + "content/" + contentId);
            yield return request;
            // The host is destroyed before parsing; no yield follows, so the rest of the coroutine
            // still runs.
            GameObject.Destroy(emptyObj.gameObject);

            if (request.error != null) {
                if (OnError != null) {
                    OnError(0, request.error);
                }
                yield break;
            }

            JSONNode content = JSON.Parse(request.text);
            // Only the exact text "360" selects Video360; anything else, a missing key included,
            // gives Video2D.
            mediaRenderingType = content["renderingType"].Value == "360" ? RenderingType.Video360 : RenderingType.Video2D;
            urls = content["urls"];

            if (OnLoaded != null) {
                OnLoaded();
            }
        }

        /// <summary>
        /// Null when the description has no URL for that quality.
        /// </summary>
        public string GetVideoUrlFromVideoQuality(VideoQualityType quality) {
            string[] keys = { "1080p", "720p", "480p" };
            // The enum's position indexes the keys: Quality720P (1) reads "720p".
            JSONNode url = urls[keys[(int)quality]];
            return url == null ? null : url.Value;
        }
    }
}
