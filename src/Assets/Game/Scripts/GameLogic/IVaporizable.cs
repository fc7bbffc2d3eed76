/*
 * Something that can be vaporized; PuzzleTile and IceBlock implement it with effects.
 */
namespace Assets.Game.Scripts.GameLogic
{
    public interface IVaporizable
    {
        void Vaporize();
    }
}
