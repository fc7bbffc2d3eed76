/*
 * Generic contract for a collection whose contents are emptied by one call.
 */
namespace Assets.Game.Scripts.GameLogic
{
    public interface IClearableCollection<T>
    {
        void Clear();
    }
}
