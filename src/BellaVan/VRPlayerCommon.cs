using UnityEngine;

namespace BellaVan {
    /// <summary>
    /// The part VRPlayer and VRAd share: the player object, and the screen state it changes.
    /// </summary>
    public class VRPlayerCommon {
        /// <summary>
        /// The content and ad service that VRPlayerInternal and VRAdInternal ask.
        /// </summary>
        public static string ServiceBaseUrl = "http://127.0.0.1:8000/";

        private BellaVanVRPlayerController prefab;
        private ScreenOrientation? savedOrientation;

        /// <summary>
        /// There is no prefab asset: the controller builds what it needs on a new object.
        /// </summary>
        protected BellaVanVRPlayerController createPrefab() {
            prefab = new GameObject("BellaVanVRPlayer").AddComponent<BellaVanVRPlayerController>();
            return prefab;
        }

        protected void destroyPrefab() {
            if (prefab != null) {
                GameObject.Destroy(prefab.gameObject);
                prefab = null;
            }
        }

        /// <summary>
        /// The player is landscape; restoreStates puts back what was saved, when anything was.
        /// </summary>
        protected void saveStates() {
            savedOrientation = Screen.orientation;
            Screen.orientation = ScreenOrientation.LandscapeLeft;
        }

        protected void restoreStates() {
            if (savedOrientation != null) {
                Screen.orientation = savedOrientation.Value;
                savedOrientation = null;
            }
        }
    }
}
