/*
 * Copies Unity's console messages other than plain logs, with their stack traces, into a log file
 * that is recreated on each run. The startup hook runs before the first scene loads. It opens the
 * file, subscribes to Unity's log, low-memory and quit events, and only then sets _canWrite, which
 * Write and the log handler check first. Quitting closes the writer and stream and clears the
 * flag. Each write is flushed at once, so no line waits in the writer's buffer.
 */
using System;
using System.IO;
using UnityEngine;
using Assets.Game.Scripts.Data;

namespace Assets.Game.Scripts.Utilities
{
    public static class LogHandler
    {
        #region Fields

        private static FileStream _fileStream;
        private static StreamWriter _streamWriter;
        private static bool _canWrite;

        #endregion

        #region Methods

        public static void Write(string message)
        {
            if (!_canWrite) return;
            _streamWriter.WriteLine(message);
            _streamWriter.Flush();
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void OnBeforeSceneLoadRuntimeMethod()
        {
            try
            {
                // FileMode.Create truncates any existing file, so each run starts with an empty
                // log.
                _fileStream = new FileStream(StaticData.LogsFilePath, FileMode.Create, FileAccess.ReadWrite);
                _streamWriter = new StreamWriter(_fileStream);
                Application.logMessageReceived += OnLogMessageReceived;
                Application.lowMemory += OnLowMemory;
                Application.quitting += OnQuitting;
                // Set last, so if any earlier step throws, the flag stays false and every write is
                // skipped.
                _canWrite = true;
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        private static void OnQuitting()
        {
            try
            {
                _streamWriter.Close();
                _fileStream.Close();
                _canWrite = false;
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        private static void OnLowMemory()
        {
            try
            {
                _streamWriter.WriteLine("Low memory!");
                _streamWriter.Flush();
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        private static void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            // Plain LogType.Log messages are dropped; only warnings, errors, asserts and
            // exceptions reach the file.
            if (!_canWrite || type == LogType.Log) return;
            try
            {
                _streamWriter.WriteLine(condition + "\r\n" + stackTrace);
                _streamWriter.Flush();
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        #endregion
    }
}
