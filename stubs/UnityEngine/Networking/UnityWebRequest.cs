// Stand-in for Unity's UnityWebRequest (UnityEngine engine stand-in): handed on to System.Net.Http.HttpClient; the
// result is taken over on the main thread, in the frame the request is seen finished.
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : System.IDisposable
    {
        #region Fields

        private static readonly HttpClient _client = new HttpClient();

        private readonly string _url;
        private readonly byte[] _body;
        private Task<long> _task;

        #endregion


        #region Properties

        public long responseCode { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError => responseCode >= 400;

        #endregion


        #region Methods

        private UnityWebRequest(string url, byte[] body)
        {
            _url = url;
            _body = body;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, formData.data);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            _task = Task.Run(Send);
            PendingOperations.Add(() =>
            {
                if (!_task.IsCompleted)
                {
                    return false;
                }

                if (_task.IsFaulted)
                {
                    isNetworkError = true;
                }
                else
                {
                    responseCode = _task.Result;
                }

                operation.Complete();
                return true;
            });
            return operation;
        }

        private async Task<long> Send()
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, _url);
            request.Content = new ByteArrayContent(_body);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            // The response body is neither read nor kept here, while Unity's Post attaches a
            // download handler that stores it.
            using var response = await _client.SendAsync(request).ConfigureAwait(false);
            return (long)response.StatusCode;
        }

        /// <summary>Nothing native to release here: Send disposes its message and response.</summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
