using UnityEngine.UI;

namespace Assets.Game.Scripts.Visual.UI
{
    /// <summary>
    /// A toggle (e.g. an item of an open dropdown) that tells whether it is the selected or highlighted one.
    /// </summary>
    public class CustomToggle : Toggle
    {
        public bool IsSelected => currentSelectionState == SelectionState.Selected ||
                                  currentSelectionState == SelectionState.Highlighted;
    }
}
