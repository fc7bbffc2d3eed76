/*
 * Trigger whose Evaluate PuzzleEventManager calls on each registered trigger in turn.
 */
namespace Assets.Game.Scripts.GameLogic
{
    public interface IEventTrigger
    {
        void Evaluate();
    }
}
