/*
 * Lazily created singleton that keeps the registered event triggers, without duplicates, and calls
 * Evaluate on each of them in registration order.
 */
using System.Collections.Generic;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Evaluates the puzzle's event triggers after each beat.
    /// </summary>
    public sealed class PuzzleEventManager
    {
        private static PuzzleEventManager _instance;

        private readonly List<IEventTrigger> _triggers = new List<IEventTrigger>(16);
        private readonly List<IEventTrigger> _buffer = new List<IEventTrigger>(16);

        public static PuzzleEventManager Instance => _instance ??= new PuzzleEventManager();

        public void Add(IEventTrigger trigger)
        {
            if (!_triggers.Contains(trigger))
            {
                _triggers.Add(trigger);
            }
        }

        public void Remove(IEventTrigger trigger)
        {
            _triggers.Remove(trigger);
        }

        public void Evaluate()
        {
            // Handlers may disable triggers while they are evaluated.
            _buffer.Clear();
            // Iterates over a copy, so a trigger removed during evaluation and not yet reached is
            // skipped, and a trigger added during evaluation waits for the next call.
            _buffer.AddRange(_triggers);
            for (var i = 0; i < _buffer.Count; i++)
            {
                if (_triggers.Contains(_buffer[i]))
                {
                    _buffer[i].Evaluate();
                }
            }

            // Emptied again so the buffer holds no trigger references between calls.
            _buffer.Clear();
        }
    }
}
