/*
 * Contract for a staged action: collision registration, prepare, begin, progress updates with
 * linear and eased values, end, complete.
 */
namespace Assets.Game.Scripts.GameLogic
{
    public interface IBeatBasedAction
    {
        void RegisterForCollisionDetection();
        void PrepareAction();
        void BeginAction();
        void UpdateAction(float linear, float easeInOut);
        void EndAction();
        void CompleteAction();
    }
}
