/*
 * Packs a statistics payload together with the device identifier and user name, writes it as an
 * encoded text file in the session statistics directory, and then posts it to the statistics URL.
 * A file is deleted only after a successful post, so data outlives failed requests and restarts. A
 * background scan sends leftover .sts files again every 60 seconds until the directory has none.
 * The component is a hidden singleton that persists across scenes and is reached through Instance,
 * and _localDataUploadCoroutine keeps more than one scan from running at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Assets.Utilities.Data;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Game.Scripts.Data
{
    [DisallowMultipleComponent]
    public class DataUploader : MonoBehaviour
    {
        /// <summary>
        /// Finds an existing component or creates one on first access, then runs Init on it; after
        /// the application starts quitting it returns null, so late callers don't create a new
        /// object during shutdown.
        /// </summary>
        public static DataUploader Instance {
            get {
                if (_quitting)
                {
                    return null;
                }
                if (_instance != null)
                {
                    return _instance;
                }
                
                var obj = FindObjectOfType<DataUploader>() ?? new GameObject(nameof(DataUploader)).AddComponent<DataUploader>();
                return (_instance ??= obj)
                    .Init();
            }
        }


        // Data Members:
        // -------------
        private static DataUploader _instance;
        private static bool _quitting;

        /// <summary>
        /// Counts all send attempts for one payload, not the retries after the first: with 5, a
        /// payload is sent up to five times.
        /// </summary>
        private static int _numberOfRetries = 5;
        
        /// <summary>
        /// Non-null while a scan for leftover files is running; checked before another scan is
        /// started.
        /// </summary>
        private Coroutine _localDataUploadCoroutine;
        
        private bool _initialized;


        // Data Methods:
        // -------------
        public void Upload(byte[] bytes)
        {
            // A null or empty payload writes no file and sends no request.
            if (bytes == null || bytes.Length == 0)
            {
                return;
            }
            
            string localDataString = null;
            string localFilePath = null;
            try
            {
                string userName = !string.IsNullOrEmpty(UserData.UserName) ? UserData.UserName : "undefined";
                var bytesList = new List<byte[]>();
                // The packed list holds device identifier, user name and payload in that order.
                bytesList.Add(Encoding.ASCII.GetBytes(SystemInfo.deviceUniqueIdentifier));
                bytesList.Add(Encoding.ASCII.GetBytes(userName));
                bytesList.Add(bytes);
                // The packed bytes are encoded as a string so the same text can go into the file
                // and into the form field.
                localDataString = BaseNumEncoding.FastEncoding(DataPacker.Pack(bytesList));

                if (!Directory.Exists(StaticData.SessionStatisticsDirectory))
                {
                    Directory.CreateDirectory(StaticData.SessionStatisticsDirectory);
                }
                // The name comes from the current UTC tick count, so each call gets its own file
                // unless two calls land on the same tick.
                string fileName = BaseNumEncoding.Encode(DateTime.UtcNow.Ticks) + ".sts";
                localFilePath = Path.Combine(StaticData.SessionStatisticsDirectory, fileName);
                File.WriteAllText(localFilePath, localDataString);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex, this);
            }
            
            // Reached with null values when packing or building the path threw, and then nothing
            // is sent.
            if (localDataString == null || localFilePath == null)
            {
                return;
            }
            
            WWWForm form = CreateForm(localDataString);
            StartCoroutine(Upload(form, localFilePath));
        }


        // Helper Methods:
        // ---------------
        private DataUploader Init()
        {
            // Both Awake and the Instance getter call Init, so this guard keeps the setup from
            // running twice.
            if (_initialized)
            {
                return this;
            }
            
            DontDestroyOnLoad(gameObject);
            gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;

            // Starts the scan once at startup, so files left behind by earlier sessions are sent.
            if (_localDataUploadCoroutine == null)
            {
                _localDataUploadCoroutine = StartCoroutine(CheckForLocalSessionStatisticsToUpload());
            }

            _initialized = true;
            return this;
        }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            
            Init();
        }

        private void OnApplicationQuit()
        {
            _quitting = true;
        }

        private void OnDestroy()
        {
            // While quitting, the static instance is left as it is, because Instance already
            // returns null.
            if (_quitting)
            {
                return;
            }
            
            StopAllCoroutines();
            
            if (_instance == this)
            {
                _instance = null;
            }
        }

        private static WWWForm CreateForm(string data)
        {
            var form = new WWWForm();
            // The form carries the statistics version in "v" and the encoded data string in "d".
            form.AddField("v", Statistics.Version.ToString());
            form.AddField("d", data);
            return form;
        }

        /// <summary>
        /// Sends the form and waits one second after each failure. Example with _numberOfRetries at
        /// 5: the first four failures raise retryCounter to 1, 2, 3 and 4 and each one sends again.
        /// The fifth failure makes it 5, which stops the loop and starts a scan if none is running,
        /// so the file still on disk is tried again later.
        /// </summary>
        private IEnumerator Upload(WWWForm form, string localFilePath)
        {
            int retryCounter = 0;
            bool retry = false;
            do
            {
                // With using var, each request is disposed at the end of its loop pass, before the
                // next attempt creates a new one.
                using var request = UnityWebRequest.Post(StaticData.StatisticsUploaderUrl, form);
                yield return request.SendWebRequest();

                if (request.isHttpError || request.isNetworkError)
                {
                    retry = ++retryCounter < _numberOfRetries;
                    if (retry)
                    {
                        yield return new WaitForSeconds(1.0f);
                    }
                    else if (_localDataUploadCoroutine == null)
                    {
                        _localDataUploadCoroutine = StartCoroutine(CheckForLocalSessionStatisticsToUpload());
                    }
                }
                else
                {
                    // Success deletes the local copy; the existence check covers a file that is
                    // already gone or was never written.
                    if (File.Exists(localFilePath))
                    {
                        File.Delete(localFilePath);
                    }
                }
            } while (retry);
        }

        /// <summary>
        /// Uploads each .sts file in turn and waits for one upload to finish before starting the
        /// next. It lists the folder again after 60 seconds for as long as the last listing found
        /// any file. It ends only when a listing is empty, then clears _localDataUploadCoroutine so
        /// a later failed upload can start a new scan.
        /// </summary>
        private IEnumerator CheckForLocalSessionStatisticsToUpload()
        {
            if (!Directory.Exists(StaticData.SessionStatisticsDirectory))
            {
                _localDataUploadCoroutine = null;
                yield break;
            }
            
            bool done;
            do
            {
                var filePaths = Directory.GetFiles(StaticData.SessionStatisticsDirectory, "*.sts");
                for (var i = 0; i < filePaths.Length; i++)
                {
                    // A listed file may be gone by now, for example deleted by an upload that
                    // Upload(byte[]) started.
                    if (!File.Exists(filePaths[i]))
                    {
                        continue;
                    }

                    WWWForm form = CreateForm(File.ReadAllText(filePaths[i]));
                    // A nested upload that fails does not start another scan, because this scan is
                    // still registered in _localDataUploadCoroutine.
                    yield return Upload(form, filePaths[i]);
                }

                // done depends on the listing taken before the uploads, so once every file has
                // been sent, one more pass finds the empty folder and ends the loop.
                done = filePaths.Length == 0;
                if (!done)
                {
                    yield return new WaitForSeconds(60.0f);
                }
            } while (!done);

            _localDataUploadCoroutine = null;
        }
    }
}
