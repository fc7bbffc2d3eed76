/*
 * Slides each child of this object in and out along local X with a rotation, staggered by
 * _delayPerButton per child, and shows or hides the child labels and extra labels. Awake snapshots
 * every child as an Entity. Show lays the children out, optionally leaving out the hints button
 * and closing its gap, then runs ExecuteShow; Hide runs ExecuteHide, which deactivates the panel
 * at the end. A single _coroutine slot holds the current animation or label timer and is stopped
 * before a new one starts. On screens narrower than MinRatioToHide, labels hide three seconds
 * after showing and come back when stray keys are pressed during gameplay.
 */
using System.Collections;
using Assets.Game.Scripts.GameLogic;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    public class PanelVisibilityBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Per-child animation state: InitLocalY is the authored height that Show offsets from, and
        /// Label is the first UiSpriteLabel under the child, inactive ones included.
        /// </summary>
        private class Entity
        {
            public readonly Transform Transform;
            public readonly UiSpriteLabel Label;
            
            public readonly float InitLocalY;

            public float Delay;
            public float Time;
            public bool IsActive;

            public Entity(Transform transform)
            {
                Transform = transform;
                Label = transform.GetComponentInChildren<UiSpriteLabel>(true);
                InitLocalY = transform.localPosition.y;
            }
        }
        
        private const float MinRatioToHide = 1.61f;     // 16:9 or smaller
        
        [SerializeField] private float _xHidden;
        [SerializeField] private float _xVisible;
        [SerializeField] private float _angleHidden;
        [SerializeField] private float _angleVisible;

        [SerializeField] private UiSpriteLabel[] _labels;
        [SerializeField] private Transform _hintsButton;
        [SerializeField] private float _yDistanceBetweenButtons;
        
        [SerializeField, Range(0f, 1f)] private float _durationPerButton = 0.3f;
        [SerializeField, Range(0f, 1f)] private float _delayPerButton = 0.1f;

        private Entity[] _entities;

        private Coroutine _coroutine;
        private bool _isHiding;

        /// <summary>
        /// Time until the last child finishes, with inactive children still counted in the stagger:
        /// four children with the defaults give 0.3 + 0.1 × 3 = 0.6 s.
        /// </summary>
        public float FadeDuration => _durationPerButton + _delayPerButton * (_entities.Length - 1);
        
        private void Awake()
        {
            // Entities match children by index, and Show and Hide loop over childCount, so both
            // assume the child count has not changed since Awake.
            _entities = new Entity[transform.childCount];

            for (int index = 0; index < transform.childCount; index++)
            {
                _entities[index] = new Entity(transform.GetChild(index));
            }
        }

        public void Show(bool displayHintsButton = true)
        {
            // A visible panel that is not sliding out is left alone; a panel in the middle of
            // hiding is restarted into a show.
            if(gameObject.activeInHierarchy && !_isHiding)
                return;
            
            _isHiding = false;
            gameObject.SetActive(true);

            if (_coroutine != null)
                StopCoroutine(_coroutine);

            int skip = 0;
            
            for (int index = 0; index < transform.childCount; index++)
            {
                var entity = _entities[index];
                var pos = entity.Transform.localPosition;
                // Each excluded entity shifts every entity after it by one
                // _yDistanceBetweenButtons, so the buttons below it fill its slot.
                pos.y = entity.InitLocalY + skip * _yDistanceBetweenButtons;
                entity.Transform.localPosition = pos;
                entity.Time = 0;
                // The delay still counts excluded entities, so their time slot in the stagger
                // stays empty.
                entity.Delay = _delayPerButton * index;
                entity.IsActive =  entity.Transform != _hintsButton || displayHintsButton;

                if (!entity.IsActive)
                    skip++;
            }

            _coroutine = StartCoroutine(ExecuteShow());
        }

        private IEnumerator ExecuteShow()
        {
            int instancesToUpdate = 0;
            for (int index = 0; index < _entities.Length; index++)
                if(_entities[index].IsActive)
                    instancesToUpdate++;

            if (instancesToUpdate == 0)
                yield break;
            
            for (int index = 0; index < _labels.Length; index++)
                _labels[index].Show();
            
            // Runs until every active entity has finished; each frame an entity first waits out
            // its delay, then advances its own time.
            while (instancesToUpdate > 0)
            {
                for (int index = 0; index < _entities.Length; index++)
                {
                    var entity = _entities[index];
                    
                    if(!entity.IsActive)
                        continue;
                    
                    if (entity.Delay > 0f)
                    {
                        entity.Delay -= Time.deltaTime;
                        continue;
                    }

                    if (entity.Time >= _durationPerButton)
                        continue;

                    entity.Time += Time.deltaTime;
                    var t = entity.Time / _durationPerButton;

                    if (t >= 1f)
                    {
                        // A child's label appears once the child has slid fully in.
                        entity.Label?.Show();
                        instancesToUpdate--;
                        t = 1f;
                    }
                    
                    // Smoothstep 3t²-2t³ eases in and out: t 0.25 gives about 0.16, and t 0.5
                    // gives 0.5.
                    t = -t * t * (2 * t - 3);
                    var xPos = Mathf.Lerp(_xHidden, _xVisible, t);
                    var pos = entity.Transform.localPosition;
                    pos.x = xPos;
                    entity.Transform.localPosition = pos;
                    
                    var angle = Mathf.Lerp(_angleHidden, _angleVisible, t);
                    entity.Transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
                }
                
                yield return new WaitForEndOfFrame();
            }

            // 4:3 (1.33) and 16:10 (1.6) fall below the limit and start the label timer; 16:9
            // (1.78) keeps the labels shown.
            _coroutine = (float)Screen.width / Screen.height < MinRatioToHide ? StartCoroutine(ExecuteHideLabels(3f)) : null;
        }

        private IEnumerator ExecuteHideLabels(float delay)
        {
            yield return new WaitForSeconds(delay);

            for (int index = 0; index < _entities.Length; index++)
                if(_entities[index].IsActive)
                    _entities[index].Label?.Hide();
            
            for (int index = 0; index < _labels.Length; index++)
                _labels[index].Hide();

            _coroutine = StartCoroutine(ExecuteObserveWrongPlayerInput());
        }

        /// <summary>
        /// Watches gameplay input for held keys that PlayerInput does not report as input while the
        /// left mouse button is up; when that happens the labels show again and a fresh
        /// three-second hide timer starts.
        /// </summary>
        private IEnumerator ExecuteObserveWrongPlayerInput()
        {
            var playerInput = GameplayFrame.Instance.PlayerInput;
            
            while (true)
            {
                if (playerInput.InputEnabled
                    && playerInput.InputScheme == PlayerInput.InputSchemes.Gameplay
                    && Input.anyKey
                    && !playerInput.HasAnyInput
                    && !Input.GetMouseButton(0))
                {
                    StopCoroutine(_coroutine);
                    for (int index = 0; index < _entities.Length; index++)
                        if(_entities[index].IsActive)
                            _entities[index].Label?.Show();
                    
                    for (int index = 0; index < _labels.Length; index++)
                        _labels[index].Show();
                    
                    _coroutine = StartCoroutine(ExecuteHideLabels(3f));
                }
                
                yield return new WaitForEndOfFrame();
            }
        }
        
        public void Hide()
        {
            if(!gameObject.activeInHierarchy)
                return;
            
            if (_coroutine != null)
                StopCoroutine(_coroutine);

            // IsActive is kept from the last Show, so an excluded hints button stays out of the
            // slide.
            for (int index = 0; index < transform.childCount; index++)
            {
                _entities[index].Time = 0;
                _entities[index].Delay = _delayPerButton * index;
            }
            
            _isHiding = true;
            _coroutine = StartCoroutine(ExecuteHide());
        }
        
        private IEnumerator ExecuteHide()
        {
            int instancesToUpdate = 0;
            for (int index = 0; index < _entities.Length; index++)
                if(_entities[index].IsActive)
                    instancesToUpdate++;

            if (instancesToUpdate == 0)
                yield break;
            
            for (int index = 0; index < _labels.Length; index++)
                _labels[index].Hide();
            
            while (instancesToUpdate > 0)
            {
                for (int index = 0; index < _entities.Length; index++)
                {
                    var entity = _entities[index];

                    if (!entity.IsActive)
                        continue;
                    
                    if (entity.Delay > 0f)
                    {
                        entity.Delay -= Time.deltaTime;
                        continue;
                    }

                    if (entity.Time >= _durationPerButton)
                        continue;

                    // Time is still zero only on the first frame after an entity's delay, so its
                    // label hides just as the entity starts moving.
                    if (System.Math.Abs(entity.Time) < 0.00001f)
                    {
                        entity.Label?.Hide();
                    }

                    entity.Time += Time.deltaTime;
                    var t = entity.Time / _durationPerButton;

                    if (t >= 1f)
                    {
                        instancesToUpdate--;
                        t = 1f;
                    }
                    
                    t = -t * t * (2 * t - 3);
                    var xPos = Mathf.Lerp(_xVisible, _xHidden, t);
                    var pos = entity.Transform.localPosition;
                    pos.x = xPos;
                    entity.Transform.localPosition = pos;
                    
                    var angle = Mathf.Lerp(_angleVisible, _angleHidden, t);
                    entity.Transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
                }
                
                yield return new WaitForEndOfFrame();
            }

            // _isHiding stays true, but with the object now inactive the next Show passes its
            // guard anyway.
            _coroutine = null;
            gameObject.SetActiveSafe(false);
        }
    }
}
