namespace Assets.Game.Scripts.Visual.Models
{
    /// <summary>
    /// The animated states of a <see cref="CharacterModel"/>; the value is the index of the state in its list.
    /// </summary>
    public enum AnimatedStateNames
    {
        Idle = 0,
        Move = 1,
        Sleep = 2
    }
}
