using UnityEngine;

namespace Assets.Game.Scripts.Audio
{
    /// <summary>
    /// A data holder class for holding a bunch of defined <see cref="MusicTheme"/>
    /// that can be played in an area.
    /// </summary>
    [CreateAssetMenu(fileName = "AreaTheme", menuName = "Audio/AreaTheme", order = 1)]
    public class AreaTheme : ScriptableObject
    {
        [SerializeField] private MusicTheme _onTheMap;
        [SerializeField] private MusicTheme _inGame;

        [SerializeField] private long[] _relatedPuzzleIds;

#pragma warning disable 0649
        [SerializeField] private string[] _relatedPuzzleNames;
#pragma warning restore 0649

        /// <summary>
        /// Returns the serialized array itself, not a copy, so writing into it changes the asset's
        /// data at runtime.
        /// </summary>
        public MusicTheme OnTheMap => _onTheMap;
        public MusicTheme InGame => _inGame;

        public long[] RelatedPuzzleIds => _relatedPuzzleIds;
    }
}
