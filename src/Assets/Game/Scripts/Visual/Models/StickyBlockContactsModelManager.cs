/*
 * Draws and maintains the sticky contacts between a sticky block and its four grid neighbours. On
 * enable it reads the neighbours once, then reads them again whenever clusters update, deco states
 * finish or a snapshot is restored. For each side it keeps the last seen occupant. When that
 * occupant changes, it tears down the old contact, picks a contact model by the new occupant's
 * type and binds that model to the occupant's facing handle. Active contacts are refreshed every
 * LateUpdate, and on disable all four are torn down and the events unsubscribed.
 */
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    public class StickyBlockContactsModelManager : MonoBehaviour
    {
        /// <summary>
        /// Contact model for puzzle tiles and obstacles; each model supplies one contact per
        /// direction.
        /// </summary>
        [SerializeField] private StickyBlockContactsModel _default;
        [SerializeField] private StickyBlockContactsModel _cherry;
        /// <summary>
        /// The three baby models are chosen by the baby seed's tag: yellow, blue or red.
        /// </summary>
        [SerializeField] private StickyBlockContactsModel _yellowBaby;
        [SerializeField] private StickyBlockContactsModel _blueBaby;
        [SerializeField] private StickyBlockContactsModel _redBaby;
        /// <summary>
        /// Optional; played once per side whose neighbour changed, so one update can play it up to
        /// four times.
        /// </summary>
        [SerializeField] private SoundEffect _soundEffect;

        private StickyBlockModel _model;

        /// <summary>
        /// Occupant whose cell's neighbours are inspected, found on this object or a parent.
        /// </summary>
        private ICellOccupant _source;

        /// <summary>
        /// Last neighbour seen on each side, compared with the current one so unchanged sides are
        /// left alone.
        /// </summary>
        private ICellOccupant _upCellOccupant;
        private ICellOccupant _downCellOccupant;
        private ICellOccupant _leftCellOccupant;
        private ICellOccupant _rightCellOccupant;

        /// <summary>
        /// Contact currently drawn on each side, or null when that side has none; taken from one of
        /// the serialized models.
        /// </summary>
        private StickyBlockContactsModel.Contact _upContact;
        private StickyBlockContactsModel.Contact _downContact;
        private StickyBlockContactsModel.Contact _leftContact;
        private StickyBlockContactsModel.Contact _rightContact;

        private void Awake()
        {
            // Both lookups search this object and its parents; Laugh is always called through ?.
            // so a missing model is tolerated.
            _model = GetComponentInParent<StickyBlockModel>();

            _source = GetComponentInParent<ICellOccupant>();
        }

        private void OnDisable()
        {
            GameplayFrame gameplayFrame = GameplayFrame.Instance;

            // Mirrors the early return in OnEnable, which makes no subscription without a frame.
            if (gameplayFrame == null)
            {
                return;
            }

            // Tearing down every side also clears the cached neighbours, so the next enable treats
            // every current neighbour as new.
            DeinitModel(Direction.Up);
            DeinitModel(Direction.Down);
            DeinitModel(Direction.Left);
            DeinitModel(Direction.Right);

            gameplayFrame.ClusterManager.AllSuperClustersUpdated -= UpdateConnections;
            gameplayFrame.BeatBasedActionManager.FinishDecoStates -= UpdateConnections;
            gameplayFrame.SnapshotManager.Restored -= UpdateConnections;
        }

        private void OnEnable()
        {
            GameplayFrame gameplayFrame = GameplayFrame.Instance;

            if (gameplayFrame == null)
            {
                return;
            }

            SnapshotManager snapshotManager = gameplayFrame.SnapshotManager;

            // The grid is read at once only in the Idle state; otherwise the first read waits one
            // frame, and the Restored subscription below triggers another read.
            if (snapshotManager.State == SnapshotManager.SnapshotManagerState.Idle)
            {
                UpdateConnections();
            }
            else
            {
                this.ExecuteWithDelayByFrameCount(UpdateConnections, 1);
            }

            // All three events call the same handler, and a call that finds no neighbour change
            // does nothing.
            snapshotManager.Restored += UpdateConnections;
            gameplayFrame.BeatBasedActionManager.FinishDecoStates += UpdateConnections;
            gameplayFrame.ClusterManager.AllSuperClustersUpdated += UpdateConnections;
        }

        private void LateUpdate()
        {
            // LateUpdate runs after every Update of the frame; sides without a contact are
            // skipped.
            _upContact?.Update();
            _downContact?.Update();
            _leftContact?.Update();
            _rightContact?.Update();
        }

        private void UpdateConnections()
        {
            // A null cell yields null, so a block with no cell ends up with no contacts. The
            // blocks for down, left and right repeat these steps.
            ICellOccupant up = _source.Cell?.Up.Occupant;

            // Comparison is by reference, so replacing one occupant with another on the same side
            // still rebuilds the contact.
            if (up != _upCellOccupant)
            {
                if (_upCellOccupant != null)
                {
                    DeinitModel(Direction.Up);
                }

                if (up != null)
                {
                    // The neighbour's opposite-side handle is used (Up neighbour → its Down
                    // handle). A sticky block without handles gets no contact, only a laugh; any
                    // other occupant without handles gets neither.
                    StickyBlockContactHandles upHandle = up.Behaviour.GetComponentInChildren<StickyBlockContactHandles>();
                    if (upHandle != null)
                    {
                        InitModel(up, upHandle.Down, Direction.Up);
                    }
                    else if (up.Behaviour is StickyBlock)
                    {
                        _model?.Laugh();
                    }
                }

                // Played on any change of this side, including a neighbour leaving.
                if (_soundEffect != null)
                {
                    _soundEffect.Play();
                }

                // Recorded even when no contact was made, so the same handle-less neighbour does
                // not trigger sound or laugh again.
                _upCellOccupant = up;
            }

            ICellOccupant down = _source.Cell?.Down.Occupant;

            if (down != _downCellOccupant)
            {
                if (_downCellOccupant != null)
                {
                    DeinitModel(Direction.Down);
                }

                if (down != null)
                {

                    StickyBlockContactHandles downHandle = down.Behaviour.GetComponentInChildren<StickyBlockContactHandles>();
                    if (downHandle != null)
                    {
                        InitModel(down, downHandle.Up, Direction.Down);
                    }
                    else if (down.Behaviour is StickyBlock)
                    {
                        _model?.Laugh();
                    }
                }

                if (_soundEffect != null)
                {
                    _soundEffect.Play();
                }
                
                _downCellOccupant = down;
            }

            ICellOccupant left = _source.Cell?.Left.Occupant;

            if (left != _leftCellOccupant)
            {
                if (_leftCellOccupant != null)
                {
                    DeinitModel(Direction.Left);
                }

                if (left != null)
                {
                    StickyBlockContactHandles leftHandle = left.Behaviour.GetComponentInChildren<StickyBlockContactHandles>();
                    if (leftHandle != null)
                    {
                        InitModel(left, leftHandle.Right, Direction.Left);
                    }
                    else if (left.Behaviour is StickyBlock)
                    {
                        _model?.Laugh();
                    }
                }

                if (_soundEffect != null)
                {
                    _soundEffect.Play();
                }
                
                _leftCellOccupant = left;
            }

            ICellOccupant right = _source.Cell?.Right.Occupant;

            if (right != _rightCellOccupant)
            {
                if (_rightCellOccupant != null)
                {
                    DeinitModel(Direction.Right);
                }

                if (right != null)
                {
                    StickyBlockContactHandles rightHandle = right.Behaviour.GetComponentInChildren<StickyBlockContactHandles>();
                    if (rightHandle != null)
                    {
                        InitModel(right, rightHandle.Left, Direction.Right);
                    }
                    else if (right.Behaviour is StickyBlock)
                    {
                        _model?.Laugh();
                    }
                }

                if (_soundEffect != null)
                {
                    _soundEffect.Play();
                }
                
                _rightCellOccupant = right;
            }
        }

        /// <summary>
        /// Chooses the contact model by the occupant's component type, tested in order. BabySeed
        /// tags other than the three listed, and unlisted types, produce no contact, yet Laugh
        /// still runs in every case.
        /// </summary>
        private void InitModel(ICellOccupant targetOccupant, Transform handle, Direction direction)
        {
            MonoBehaviour behaviour = targetOccupant.Behaviour;
            
            if (behaviour != null)
            {
                switch (behaviour)
                {
                    case PuzzleTile _:
                        InitModel(_default, handle, direction, targetOccupant);
                        break;
                    case Cherry _:
                        InitModel(_cherry, handle, direction, targetOccupant);
                        break;
                    case BabySeed babySeed:
                    {
                        switch (babySeed.tag)
                        {
                            case "yellow":
                                InitModel(_yellowBaby, handle, direction, targetOccupant);
                                break;
                            case "blue":
                                InitModel(_blueBaby, handle, direction, targetOccupant);
                                break;
                            case "red":
                                InitModel(_redBaby, handle, direction, targetOccupant);
                                break;
                        }
                        break;
                    }
                    case Obstacle _:
                        InitModel(_default, handle, direction, targetOccupant);
                        break;
                }
            }

            _model?.Laugh();
        }

        /// <summary>
        /// Takes the direction's contact from the chosen model, binds it to the neighbour's handle
        /// and records the neighbour. Because each model owns one contact per side, two sides using
        /// the same model still get separate contacts.
        /// </summary>
        private void InitModel(StickyBlockContactsModel model, Transform handle, Direction direction, ICellOccupant targetOccupant)
        {
            switch (direction)
            {
                case Direction.Up:
                    _upContact = model.Up;
                    _upContact.Init(handle);
                    _upCellOccupant = targetOccupant;
                    break;
                case Direction.Down:
                    _downContact = model.Down;
                    _downContact.Init(handle);
                    _downCellOccupant = targetOccupant;
                    break;
                case Direction.Left:
                    _leftContact = model.Left;
                    _leftContact.Init(handle);
                    _leftCellOccupant = targetOccupant;
                    break;
                case Direction.Right:
                    _rightContact = model.Right;
                    _rightContact.Init(handle);
                    _rightCellOccupant = targetOccupant;
                    break;
            }
        }

        /// <summary>
        /// Deinit is skipped for a side with no contact; the cached neighbour is cleared either
        /// way.
        /// </summary>
        private void DeinitModel(Direction direction)
        {
            switch (direction)
            {
                case Direction.Up:
                    _upContact?.Deinit();
                    _upContact = null;
                    _upCellOccupant = null;
                    break;
                case Direction.Down:
                    _downContact?.Deinit();
                    _downContact = null;
                    _downCellOccupant = null;
                    break;
                case Direction.Left:
                    _leftContact?.Deinit();
                    _leftContact = null;
                    _leftCellOccupant = null;
                    break;
                case Direction.Right:
                    _rightContact?.Deinit();
                    _rightContact = null;
                    _rightCellOccupant = null;
                    break;
            }
        }

        private enum Direction
        {
            Up,
            Down,
            Left,
            Right,
        }
    }
}
