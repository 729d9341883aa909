/*
 * Declares GLinkCompairer, a value type with no fields or members.
 */
namespace Jaltavan.Helpers {

    public struct GLinkCompairer {
    }
}
