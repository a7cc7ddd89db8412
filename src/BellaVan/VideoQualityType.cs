/*
 * Qualities 0 to 2, which VRPlayerInternal maps to "1080p", "720p" and "480p".
 */
namespace BellaVan {
    public enum VideoQualityType {
        Quality1080P,
        Quality720P,
        Quality480P
    }
}
