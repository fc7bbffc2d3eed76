/*
 * Shows a hand cursor as open or closed by swapping the body and outline sprites together. IsOpen
 * is write-only: the state is not stored, and each assignment simply sets both sprites.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    public class TwoStateHandCursor : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _sprite;
        [SerializeField] private SpriteRenderer _outline;

        [SerializeField] private Sprite _handOpenedSprite;
        [SerializeField] private Sprite _handOpenedOutlineSprite;

        [SerializeField] private Sprite _handClosedSprite;
        [SerializeField] private Sprite _handClosedOutlineSprite;

        public bool IsOpen
        {
            set
            {
                if (value)
                {
                    _sprite.sprite = _handOpenedSprite;
                    _outline.sprite = _handOpenedOutlineSprite;
                }
                else
                {
                    _sprite.sprite = _handClosedSprite;
                    _outline.sprite = _handClosedOutlineSprite;
                }
            }
        }
    }
}
