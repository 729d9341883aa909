/*
 * An input format whose feature count and names can be read and set.
 */
using Jaltavan.Core;
namespace Jaltavan.Data {
    public interface FeatureRestrictedFormat : InputFormat{
        int Features { get; set; }
        string[] Names { get; set; }
    }
}
