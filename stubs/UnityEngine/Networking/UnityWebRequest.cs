// Stand-in for Unity's UnityWebRequest (UnityEngine engine stand-in): handed on to System.Net.Http.HttpClient; the
// result is taken over on the main thread, in the frame the request is seen finished.
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        #region Fields

        private static readonly HttpClient _client = new HttpClient();

        private readonly string _url;
        private readonly string _method;
        private readonly byte[] _body;
        private Task<(long code, string text)> _task;

        #endregion


        #region Properties

        public bool isDone { get; private set; }

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError => responseCode >= 400;

        #endregion


        #region Methods

        private UnityWebRequest(string url, string method, byte[] body)
        {
            _url = url;
            _method = method;
            _body = body;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, "POST", formData.data);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation(this);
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
                    error = _task.Exception?.GetBaseException().Message;
                }
                else
                {
                    responseCode = _task.Result.code;
                    error = isHttpError ? $"HTTP/1.1 {responseCode} {_task.Result.text}" : null;
                }

                isDone = true;
                operation.Complete();
                return true;
            });
            return operation;
        }

        private async Task<(long code, string text)> Send()
        {
            using var request = new HttpRequestMessage(new HttpMethod(_method), _url);
            if (_body != null)
            {
                request.Content = new ByteArrayContent(_body);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            }

            using var response = await _client.SendAsync(request).ConfigureAwait(false);
            return ((long)response.StatusCode, await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }

        #endregion
    }
}
