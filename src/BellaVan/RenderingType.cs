/*
 * How a video is shown: Video360 selects the sphere, Video2D the flat screen.
 */
namespace BellaVan {
    public enum RenderingType {
        Video2D,
        Video360
    }
}
