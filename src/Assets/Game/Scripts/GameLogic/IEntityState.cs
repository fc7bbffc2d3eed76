/*
 * Writes the entity's state into a snapshot passed by reference, which may be replaced.
 */
namespace Assets.Game.Scripts.GameLogic
{
    public interface IEntityState
    {
        void CreateSnapshot(ref IEntityStateSnapshot snapshot);
    }
}
