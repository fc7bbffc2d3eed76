/*
 * Receives notice when an occupant adds a cell property, or when one is removed.
 */
namespace Assets.Game.Scripts.PuzzleSystem
{
    public interface ICellPropertyChangedListener
    {
        void OnPropertyAdded(ICellProperty property, ICellOccupant source);
        void OnPropertyRemoved(ICellProperty property);
    }
}
