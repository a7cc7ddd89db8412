/*
 * Four kinds of ad impression, numbered 0 (Direct) to 3 (Unsupported).
 */
namespace BellaVan {
    public enum AdImpressionType {
        Direct,
        BellavanAdNetwork,
        Passback,
        Unsupported
    }
}
