/*
 * Saved entity state that can be emptied or restored through a callback.
 */
using System;

namespace Assets.Game.Scripts.GameLogic
{
    public interface IEntityStateSnapshot
    {
        void Clear();
        void Restore(Action<IEntityState> hasChanged);
    }
}
