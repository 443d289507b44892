/*
 * Contract for objects notified when the game pauses and when it resumes.
 */
namespace Zenravo.Core
{
    public interface IPauseable
    {
        void OnGamePaused();
        void OnGameResumed();
    }
}
