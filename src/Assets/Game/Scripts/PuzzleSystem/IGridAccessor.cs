/*
 * Grid queries and updates shared by cells and puzzle pieces. It steps from a cell to its
 * neighbour in each of four directions and builds clusters or connected selections from an origin
 * into lists the caller supplies. It also refreshes the cells of occupants, maps a position to a
 * cell, and fills a list of id-count pairs for one gameplay object type.
 */
using System.Collections.Generic;
using Assets.Game.Scripts.GameLogic;
using UnityEngine;

namespace Assets.Game.Scripts.PuzzleSystem
{
    public interface IGridAccessor
    {
        int NumberHorizontal { get; }
        int NumberVertical { get; }

        Cell Left(Cell source);
        Cell Right(Cell source);
        Cell Up(Cell source);
        Cell Down(Cell source);
        bool CreateCluster(IClusterable origin, List<IClusterable> entities);
        bool CreateCluster(IClusterable origin, List<IClusterable> selection, List<IClusterable> entities);
        bool SelectConnectedByType<T>(IClusterable origin, List<T> entities);
        bool SelectPuzzleTilesById(PuzzleTile origin, List<PuzzleTile> selected, List<PuzzleTile> blocked);
        void UpdateCellsPosition(List<ICellOccupant> entities);
        Cell ToCell(Vector2 position);
        void Count<T>(List<IdCountPair> list) where T : GameplayObject;
    }
}
