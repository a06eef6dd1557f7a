/*
 * Runs a single-lane HTTP request queue on a Unity coroutine. Callers add Request objects to
 * requestQueue and start the pump. MessageThreadMain takes them one at a time through
 * GetNextRequest. MakeRequest posts each one with WWW, polls it every frame against a timeout, and
 * passes the result to the subclass's HandleResponse or to HandleWebException. Ids given to
 * RemoveRequest cancel queued or in-flight requests. currentRequest and lastErrorRequest gate the
 * pump, so after a failure nothing is sent until ClearErrorRequest or RetryErrorRequest runs.
 * Cookies from replies are merged into the COOKIE header sent with every later request.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TelreVo.Net;
using TelreVo.Game.ServiceModel.Dtos;

public abstract class BaseClient : MonoBehaviour
{
    public string ServiceUrl { get; protected set; }

    private readonly string UserAgent = "NinjaServiceClient 1.0";
    private readonly string ContentType = "application/json";
    protected long lastRequestId = 0;
    protected string FallbackServiceUrl { get; set; }
    protected LinkedList<Request> requestQueue = new LinkedList<Request>();
    /// <summary>
    /// Ids of cancelled requests, kept in ascending order so BinarySearch works. RemoveRequest
    /// re-sorts after each add, and List.Remove keeps the order.
    /// </summary>
    protected List<long> removedRequestIds = new List<long>();
    public GlobalErrorCallback ServiceErrorCallback { get; set; }
    public MessageCallback OnMessage { get; set; }
    /// <summary>
    /// Headers sent with every request. SetCookie rewrites the COOKIE entry as replies arrive.
    /// </summary>
    private Dictionary<string, string> clientHeaders = new Dictionary<string, string>();

    protected abstract void HandleResponse(Request request);

    private Stopwatch Timer {get; set; }

    public bool Initialize(
        String serviceUrl, 
        String fallbackServiceUrl, 
        GlobalErrorCallback errorCallback)
    {
        Log("[ServiceClient] Initialize");

        InitTimer();

        // Returns before any header is added, so a later call with valid URLs can still succeed.
        // After a successful call, another call reaches Dictionary.Add with keys already present,
        // which throws.
        if (String.IsNullOrEmpty(serviceUrl) || String.IsNullOrEmpty(fallbackServiceUrl))
        {
            return false;
        }

        ServiceErrorCallback = errorCallback;
        clientHeaders.Add("CONTENT-TYPE", ContentType);
        clientHeaders.Add("USER-AGENT", UserAgent);
        clientHeaders.Add("COOKIE", "Version=0");
        FallbackServiceUrl = fallbackServiceUrl;
        SetServiceUrl(serviceUrl);

        return true;
    }

    /// <summary>
    /// Loop flag for MessageThreadMain. Clearing it ends the loop only after its current iteration
    /// and does not abort a request in flight.
    /// </summary>
    private bool PumpMessages;
    protected void StopMessagePumpThread()
    {
        if (PumpMessages)
        {
            PumpMessages = false;
        }
    }

    protected void StartMessagePumpThread()
    {
        Log("[ServiceClient] Starting coroutine");
        if (!PumpMessages)
        {
            PumpMessages = true;
            StartCoroutine(MessageThreadMain());
        }
    }

    /// <summary>
    /// Ids always grow, even if the clock has not moved. With lastRequestId 500 and Ticks 500 the
    /// result is 501; with Ticks 900 it is 900.
    /// </summary>
    protected long GetRequestId() {
        long id = DateTime.UtcNow.Ticks;
        if (lastRequestId < id) {
            lastRequestId = id;
        }
        else {
            ++lastRequestId;
        }

        return lastRequestId;
    }

    public void RemoveRequest(long id)
    {
        removedRequestIds.Add(id);
        removedRequestIds.Sort();
    }

    protected virtual void SetServiceUrl(string url)
    {
        if (!url.EndsWith("/"))
        {
            url += "/";
        }
        // Request URLs are appended to this root; an input of "svc" yields "svc/json/reply/".
        ServiceUrl = String.Format("{0}json/reply/", url);
    }
    
    IEnumerator MessageThreadMain()
    {
        do
        {
            // Only one request is in flight at a time. While lastErrorRequest is set, the pump
            // idles each frame until it is released.
            if (currentRequest == null && lastErrorRequest == null)
            {
                currentRequest = GetNextRequest();
                if (currentRequest == null)
                {
                    // The cancellation list is emptied whenever GetNextRequest yields nothing, so
                    // ids do not pile up.
                    removedRequestIds.Clear();
                }
                else
                {
                    // Waits for the whole exchange, callbacks included, before the next check.
                    yield return StartCoroutine(MakeRequest(currentRequest));
                }
            }

            yield return new WaitForEndOfFrame();
        } while (PumpMessages);
    }

    protected bool HasNextRequest()
    {
        return requestQueue.Count != 0;
    }

    protected virtual Request GetNextRequest()
    {  
        // Discards cancelled requests at the front and drops each matched id as it goes.
        while (HasNextRequest())
        {
            Request next = requestQueue.First.Value;
            requestQueue.RemoveFirst();
            if (removedRequestIds.BinarySearch(next.RequestId) < 0)
            {
                return next;
            }
            removedRequestIds.Remove(next.RequestId);
        }

        return null;
    }

    protected virtual long TimeOutTime
    {
        get
        {
            // Milliseconds; IsTimedOut compares the Stopwatch against this value.
            return 10000; // 10s 
        }
    }

    private void InitTimer() {
        Timer = new Stopwatch();
    }

    private void ResetTimer() {
        Timer.Reset();
        Timer.Start();
    }

    private bool IsTimedOut 
    {
        get 
        {
            return Timer.ElapsedMilliseconds > TimeOutTime;
        }
    }

    private IEnumerator MakeRequest(Request request)
    {
        // Null for GET requests; an empty array when there is no payload or it fails to serialize;
        // otherwise UTF-8 JSON.
        byte[] payloadBytes = PrepareRequest(request);

        Log("[ServiceClient] Request=" + request.Url + ", ResetKeepAliveTimer=" + request.ResetKeepAliveTimer);
        // Login bodies carry credentials, so they are kept out of the OnMessage log.
        bool hidePayload = request.Url != null && request.Url.Contains("auth/credentials");
        Log("[ServiceClient] Payload=" + (hidePayload ? "[hidden]" : (payloadBytes != null ? System.Text.Encoding.UTF8.GetString(payloadBytes) : "null")));

        // No second attempt; the error is posted up the error chain to pop a modal dialog.
        int retryCount = 1;

        while (retryCount > 0)
        {
            using (WWW www = new WWW(ServiceUrl + request.Url, payloadBytes, clientHeaders))
            {
                // The Stopwatch restarts for each attempt and is polled once per frame. With the
                // base 10000 ms limit, a reply taking 12 s ends as "Timed out".
                ResetTimer();
                bool TimeOut = IsTimedOut;

                while (!www.isDone && !TimeOut)
                {
                    TimeOut = IsTimedOut;

                    yield return new WaitForEndOfFrame();
                }

                Log("[ServiceClient] Timed out:" + TimeOut);

                // drstatus header indicates to force login page.
                if (!TimeOut && HandleDrStatus(request, www.responseHeaders))
                {
                    // Cancel all current requests.
                    currentRequest = null; 
                    // The DRSTATUS check runs before the error check, so it applies to failed
                    // replies too. If the callback returns true, the request and all queued ones
                    // are dropped with no response handling.
                    requestQueue.Clear();
                    break;
                }

                bool isSuccess = String.IsNullOrEmpty(www.error) && !TimeOut;

                if (isSuccess)
                {
                    request.ResponseBytes = www.bytes;
                    // Cookies are stored before the cancellation check, so even a cancelled
                    // request's reply updates the session.
                    SetCookies(request, www.responseHeaders);
                    if (removedRequestIds.BinarySearch(request.RequestId) >= 0)
                    {
                        removedRequestIds.Remove(request.RequestId);
                    } else {
                        HandleResponse(request);
                    }
                    currentRequest = null;
                    retryCount = 0;
                }
                else
                {
                    string error = TimeOut ? "Timed out" : www.error;
                    Log("[ServiceClient][Response] Error=" + error);
                    retryCount--;
                    // A cancelled request that fails is dropped without any error callback.
                    if (removedRequestIds.BinarySearch(request.RequestId) >= 0)
                    {
                        removedRequestIds.Remove(request.RequestId);
                        currentRequest = null;
                        retryCount = 0;
                    }
                    else if (retryCount > 0)
                    {
                        Log("[ServerClient] Trying again in 0.5s. RetryCount=" + retryCount);
                        yield return new WaitForEndOfFrame();
                    }
                    else
                    {
                        // currentRequest stays set here, which keeps the pump idle until the error
                        // is cleared or retried.
                        HandleWebException(request, error);
                    }
                }
            }
        }

        yield return null;
    }

    public void ClearErrorRequest() {
        lastErrorRequest = null;
        currentRequest = null;
    }

    /// <summary>
    /// Returns the global callback's verdict, with the header value as the message. Returns false
    /// when the header or the callback is absent.
    /// </summary>
    private bool HandleDrStatus(Request request, Dictionary<string, string> headers)
    {
        if(!headers.ContainsKey("DRSTATUS")) {
            return false;
        }
        if(ServiceErrorCallback == null) {
            return false;
        }
        
        ResponseStatus status = new ResponseStatus {
            ErrorCode = "DRSTATUS",
            Message = headers["DRSTATUS"],
            Errors = new List<ResponseError>()
        };
        ErrorResponse error = new ErrorResponse{ResponseStatus = status, Url=request.Url};
        return ServiceErrorCallback(request, error);

    }

    /// <summary>
    /// Only headers keyed exactly "SET-COOKIE" are read.
    /// </summary>
    private void SetCookies(Request request, Dictionary<string, string> headers)
    {
        foreach(KeyValuePair<string, string> pair in headers)
        {
            if (pair.Key != "SET-COOKIE")
            {
                continue;
            }

            // After login the session id from the response body is set in the cookie header,
            // replacing any earlier one; a body that fails to parse is ignored and only the header
            // cookie below is kept.
            if(request.Url.Contains("auth/credentials"))
            {
                try {

                    string responseString = Encoding.UTF8.GetString(
                        request.ResponseBytes);
                    AuthenticateUserResponse response = (AuthenticateUserResponse)JSONWrapper.Deserialize(responseString,
                        request.ResponseType);

                    if (response != null)
                    {
                        SetCookie("ss-id=" + response.SessionId);
                    }

                }
                catch(Exception) {}
            }

            // remove unvalued attributes from header, as the client will
            // validating against a cookie store.
            try {
                string value = pair.Value;
                // Only the first name=value pair of each Set-Cookie header is kept; later parts
                // are attributes. Each kept cookie replaces any earlier cookie of the same name
                // in the header.
                string[] cookies = value.Split(new char[] { ';', ',' },
                    StringSplitOptions.RemoveEmptyEntries);
                if (0 == cookies.Length)
                {
                    continue;
                }

                // Example: "ss-id=abc; path=/; HttpOnly" gives "ss-id=abc".
                SetCookie(cookies[0]);
            } catch (Exception) {}
        }
    }

    /// <summary>
    /// Keeps the existing pairs with other names in order, drops empty segments and appends the new
    /// pair. Example: "Version=0; ss-id=a" with "ss-id=b" becomes "Version=0; ss-id=b".
    /// </summary>
    private void SetCookie(string nameValue)
    {
        string name = nameValue.Split('=')[0].Trim();
        List<string> parts = new List<string>();
        string existing;
        if (clientHeaders.TryGetValue("COOKIE", out existing))
        {
            foreach (string part in existing.Split(';'))
            {
                string trimmed = part.Trim();
                if (trimmed.Length == 0 || trimmed.Split('=')[0].Trim() == name)
                {
                    continue;
                }
                parts.Add(trimmed);
            }
        }
        parts.Add(nameValue.Trim());
        clientHeaders["COOKIE"] = string.Join("; ", parts.ToArray());
    }

    private byte[] PrepareRequest(Request request)
    {
        if (request.HttpGet)
        {
            return null;
        }
        
        if (request.Payload == null)
        {
            return new byte[0];
        }

        try
        {
            string payloadJson = JSONWrapper.Serialize<object>(request.Payload);
            return System.Text.Encoding.UTF8.GetBytes(payloadJson);
        }
        catch (Exception)
        {
            // A payload that cannot be serialized is sent as an empty body instead of failing the
            // request.
            return new byte[0];
        }
    }

    // currentRequest and lastErrorRequest just let us never block the thread
    private Request currentRequest = null;
    private Request lastErrorRequest = null;

    protected void HandleWebException(Request request, string error) {
        Log("[BaseClient] Failed Request=" + request.Url);
        ErrorResponse errorResponse = null;

        // create an error response from our custom protocol/web protocol
        ResponseStatus status = new ResponseStatus {
                ErrorCode = error,
                Message = error,
                Errors = new List<ResponseError>()
        };
        errorResponse = new ErrorResponse{ResponseStatus = status, Url = request.Url};

        // This is set before the callback runs, so a callback that calls RetryErrorRequest finds
        // the request to requeue.
        lastErrorRequest = request;

        if (ServiceErrorCallback != null && ! request.IgnoreFailRequest)
        {
            Log("[BaseClient] No exception handler for request, invoking ServiceErrorCallback");
            ServiceErrorCallback(request, errorResponse);
        } else {
            // A request marked IgnoreFailRequest, or any failure with no callback set, is dropped
            // so the pump continues.
            ClearErrorRequest();
        }
    }

    protected void Log(string message)
    {
        if(OnMessage != null) {
            OnMessage(message);
        }
    }

    /// <summary>
    /// Puts the failed request at the head of the queue and releases the pump, so it is sent next.
    /// Does nothing when no failure is pending.
    /// </summary>
    public void RetryErrorRequest() {
        if(lastErrorRequest != null) {
            requestQueue.AddFirst(lastErrorRequest);
            ClearErrorRequest();
        }
    }
}
