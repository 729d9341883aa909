/*
 * Supplies an image at three sizes: small, medium and large.
 */
using System.Drawing;

namespace Jaltavan.Core {
    public interface IconProvider {
        Image GetSmallIcon();
        Image GetMediumIcon();
        Image GetLargeIcon();
    }
}
