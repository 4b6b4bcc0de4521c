// Stand-in for the Unity engine: web requests (UnityEngine.Networking.UnityWebRequest with its upload and
// download handlers) done as real HTTP with System.Net.Http, to whatever URL the caller gives. The request
// runs in the background; the frame loop completes it between frames (isDone, responseCode, error and the
// downloaded data all appear at once), so a coroutine can `yield return request.SendWebRequest()`.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient _client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _responseHeaders;
        private CancellationTokenSource _cancel;
        private bool _sent;
        private volatile bool _aborted;

        public UnityWebRequest() : this(null, kHttpVerbGET)
        {
        }

        public UnityWebRequest(string url) : this(url, kHttpVerbGET)
        {
        }

        public UnityWebRequest(string url, string method) : this(url, method, null, null)
        {
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        /// <summary>Sends the form's data with its content type (url-encoded, or multipart when it has binary data).</summary>
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var upload = new UploadHandlerRaw(formData.data);
            upload.contentType = formData.headers["Content-Type"];
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData));
        }

        /// <summary>
        /// These setters, like SetRequestHeader below, still accept changes after SendWebRequest,
        /// whereas Unity throws InvalidOperationException once the request has been sent. Here a
        /// late change is kept but has no effect on the request, because BuildMessage has already
        /// built the outgoing message.
        /// </summary>
        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        /// <summary>Seconds before the request is given up; 0 waits for ever.</summary>
        public int timeout { get; set; }

        public bool isDone { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }

        /// <summary>
        /// This stub does not check the header name or whether the request was already sent,
        /// whereas Unity throws for an empty name or a header set after sending. A header added
        /// after SendWebRequest is stored but never sent, because BuildMessage copies the headers
        /// only once.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            _requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name)
        {
            string value;
            return _requestHeaders.TryGetValue(name, out value) ? value : null;
        }

        public string GetResponseHeader(string name)
        {
            string value;
            return _responseHeaders != null && _responseHeaders.TryGetValue(name, out value) ? value : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return _responseHeaders;
        }

        /// <summary>Starts the request; the returned operation is done once the response (or the failure) is in.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_sent)
                throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
            _sent = true;
            result = Result.InProgress;
            var operation = new UnityWebRequestAsyncOperation(this);
            HttpRequestMessage message;
            try
            {
                message = BuildMessage();
            }
            catch (Exception e) when (e is UriFormatException || e is ArgumentException || e is InvalidOperationException)
            {
                operation.work = Task.FromResult(new Outcome { result = Result.ConnectionError, error = e.Message });
                EngineLoop.Track(operation);
                return operation;
            }
            _cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            operation.work = Send(message, _cancel);
            EngineLoop.Track(operation);
            return operation;
        }

        public void Abort()
        {
            if (_cancel != null && !isDone)
            {
                _aborted = true;
                _cancel.Cancel();
            }
        }

        public void Dispose()
        {
            _cancel?.Dispose();
            uploadHandler?.Dispose();
            downloadHandler?.Dispose();
        }

        private HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(method.ToUpperInvariant()), new Uri(url));
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                var contentType = GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream";
                message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            }
            foreach (var header in _requestHeaders)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return message;
        }

        internal sealed class Outcome
        {
            public Result result;
            public long responseCode;
            public string error;
            public byte[] body;
            public Dictionary<string, string> headers;
        }

        private async Task<Outcome> Send(HttpRequestMessage message, CancellationTokenSource cancel)
        {
            var outcome = new Outcome();
            try
            {
                using (message)
                using (var response = await _client.SendAsync(message, cancel.Token).ConfigureAwait(false))
                {
                    outcome.body = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                    outcome.responseCode = (long)response.StatusCode;
                    outcome.headers = response.Headers.Concat(response.Content.Headers)
                        .GroupBy(h => h.Key, StringComparer.OrdinalIgnoreCase)
                        .ToDictionary(g => g.Key, g => string.Join(", ", g.SelectMany(h => h.Value)), StringComparer.OrdinalIgnoreCase);
                    if (outcome.responseCode >= 400)
                    {
                        outcome.result = Result.ProtocolError;
                        outcome.error = "HTTP/1.1 " + outcome.responseCode + " " + response.ReasonPhrase;
                    }
                    else
                    {
                        outcome.result = Result.Success;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                outcome.result = Result.ConnectionError;
                outcome.error = _aborted ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException e)
            {
                outcome.result = Result.ConnectionError;
                outcome.error = "Cannot connect to destination host (" + e.Message + ")";
            }
            return outcome;
        }

        /// <summary>Takes the outcome in, on the frame loop's thread.</summary>
        internal void Complete(Outcome outcome)
        {
            result = outcome.result;
            responseCode = outcome.responseCode;
            error = outcome.error;
            _responseHeaders = outcome.headers;
            if (downloadHandler != null && outcome.body != null)
                downloadHandler.Receive(outcome.body);
            isDone = true;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }

        public UnityWebRequest webRequest { get; private set; }

        internal override void OnComplete()
        {
            webRequest.Complete(((Task<UnityWebRequest.Outcome>)work).Result);
        }
    }

    public abstract class UploadHandler : IDisposable
    {
        internal byte[] payload;

        public byte[] data { get { return payload; } }
        public string contentType { get; set; }

        public void Dispose()
        {
        }
    }

    /// <summary>Sends the given bytes as the request body.</summary>
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            payload = data;
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        private byte[] _data;

        public bool isDone { get; private set; }
        public byte[] data { get { return _data; } }
        public string text { get { return _data != null ? Encoding.UTF8.GetString(_data) : null; } }

        internal void Receive(byte[] body)
        {
            _data = body;
            isDone = true;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Keeps the response body in memory.</summary>
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
