/*
 * States an ad can be in, numbered 0 (Idle) to 5 (Failed).
 */
namespace BellaVan {
    public enum AdState {
        Idle,
        Loading,
        Ready,
        Showing,
        Completed,
        Failed
    }
}
