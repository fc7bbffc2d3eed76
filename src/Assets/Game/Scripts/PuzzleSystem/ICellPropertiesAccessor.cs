/*
 * Adds and removes listeners for property changes on one given cell.
 */
namespace Assets.Game.Scripts.PuzzleSystem
{
    public interface ICellPropertiesAccessor
    {
        void AddCellPropertyChangedListener(Cell cell, ICellPropertyChangedListener listener);
        void RemoveCellPropertyChangedListener(Cell cell, ICellPropertyChangedListener listener);
    }
}
