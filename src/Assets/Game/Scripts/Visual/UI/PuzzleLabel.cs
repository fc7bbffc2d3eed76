/*
 * Shows the loaded puzzle's position in a TextMeshPro label, subscribing at Start to the puzzle
 * manager's load event and rewriting the text each time a puzzle loads.
 */
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using TMPro;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class PuzzleLabel : MonoBehaviour
    {
        private TextMeshProUGUI _text;
        
        private void Start()
        {
            _text = GetComponent<TextMeshProUGUI>();
            
            GameplayFrame.Instance.PuzzleManager.PuzzleLoaded += PuzzleManagerOnPuzzleLoaded;
        }

        private void PuzzleManagerOnPuzzleLoaded(Puzzle puzzle)
        {
            // The puzzle map converts the puzzle's Id into its display order.
            _text.text = $@"Puzzle {GameplayFrame.Instance.PuzzleMap.IdToOrder(puzzle.Id)}";
        }
    }
}
