/*
 * Splash panel that signals completion through its Done event.
 */
namespace Jaltavan.Core
{
    public interface VisualizerSplashPanel
    {
        event EmptyEventHandler Done;
    }
}
