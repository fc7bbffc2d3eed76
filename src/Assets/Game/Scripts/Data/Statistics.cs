/*
 * Records one play session per puzzle load, holding the puzzle id, start time, and move and undo
 * counts, and packs it into bytes when the session ends. Init must run once, after GameplayFrame
 * holds its Player, and hooks puzzle load, the end of beat-based actions and snapshot restore.
 * Puzzles the player has already finished are not recorded.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Utilities.Data;
using Assets.Utilities.Types.Encoded;
using UnityEngine;

namespace Assets.Game.Scripts.Data
{
    public static class Statistics
    {
        public static int Version => _version;


        public static void Init()
        {
            if (_initialized)
            {
                return;
            }

            var frame = GameplayFrame.Instance;

            _player = frame.Player;
            
            frame.PuzzleManager.PuzzleLoaded += PuzzleManagerOnPuzzleLoaded;
            frame.BeatBasedActionManager.Finished += BeatBasedActionManagerOnFinished;
            frame.SnapshotManager.Restored += SnapshotManagerOnRestored;

            _initialized = true;
        }

        public static byte[] FinishAndPack()
        {
            // Returns null when not initialized, not recording, or already packed, since packing
            // ends the recording.
            if (!_initialized || !_recording)
            {
                return null;
            }

            _recording = false;
            
            var data = new List<byte[]>();
            // Seven entries in fixed order: AbtVersion, statistics version, puzzle id, session id,
            // elapsed seconds, moves, undos.
            data.Add(BitConverter.GetBytes(StaticData.AbtVersion));
            data.Add(BitConverter.GetBytes(_version));
            data.Add(EncodedLong.ToByteArray(_puzzleId));
            data.Add(EncodedLong.ToByteArray(_sessionId));
            // Elapsed time is the current Time.time minus the Time.time stored at load.
            data.Add(EncodedFloat.ToByteArray(new EncodedFloat(Time.time - _sessionStartTimeStamp.Value)));
            data.Add(EncodedInt.ToByteArray(_moveCounter));
            data.Add(EncodedInt.ToByteArray(_undoCounter));

            return DataPacker.Pack(data);
        }
        
        // Helper Methods:
        // ---------------
        private static void PuzzleManagerOnPuzzleLoaded(Puzzle puzzle)
        {
            // Loading an already finished puzzle turns recording off, so a session still running
            // from an earlier puzzle is dropped too.
            if (_player.HasFinished(puzzle.Id))
            {
                _recording = false;
                return;
            }
            
            _puzzleId.Value = puzzle.Id;
            // The session id is the UTC tick count at load.
            _sessionId.Value = DateTime.UtcNow.Ticks;
            _sessionStartTimeStamp.Value = Time.time;
            _moveCounter.Value = 0;
            _undoCounter.Value = 0;
            
            _recording = true;
        }

        private static void BeatBasedActionManagerOnFinished()
        {
            if (!_recording)
            {
                return;
            }
            
            // Each finished beat-based action counts as one move.
            _moveCounter++;
        }
        
        private static void SnapshotManagerOnRestored()
        {
            if (!_recording)
            {
                return;
            }
            
            // Each snapshot restore counts as one undo.
            _undoCounter++;
        }
        
        
        // Data Members:
        // -------------
        private static int _version;
        private static Player _player;

        private static bool _initialized;
        
        private static EncodedLong _puzzleId;
        private static EncodedLong _sessionId;
        private static EncodedFloat _sessionStartTimeStamp;
        private static EncodedInt _moveCounter;
        private static EncodedInt _undoCounter;

        private static bool _recording;
    }
}
