/*
 * Fetches raw bytes from URLs under the plain service root. QueueDataRequest adds a GET request
 * and starts the pump. HandleResponse passes ResponseBytes to the caller's callback and stops the
 * pump once the queue is empty. Each request is allowed 120 s, and its failures skip the global
 * error callback.
 */
using System;
using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Net;

public class DataClient : BaseClient
{
    public DataClient() : base()
    {
    }

    public bool Initialize(
        String serviceUrl,
        String fallbackServiceUrl,
        GlobalErrorCallback errorCallback)
    {
        base.Initialize(serviceUrl, fallbackServiceUrl, errorCallback);

        return true;
    }

    public void QueueDataRequest(string url, object payload, ResponseCallback callback, ErrorCallback errorCallback) {
        requestQueue.AddLast(new Request {
            Url = url, 
            Payload = payload,
            OnResponse = callback,
            OnError = errorCallback,
            ResponseType = null,
            ResetKeepAliveTimer = false,
            HttpGet = true, 
            ErrorFlushRequest = true,
            IgnoreFailRequest = true
        });
        // StartMessagePumpThread does nothing if the pump is already running.
        StartMessagePumpThread();
    } 

    protected override void SetServiceUrl(string url)
    {
        if (!url.EndsWith("/")) {
            url += "/";
        }
        // No "json/reply/" suffix is added here; "svc" becomes "svc/".
        ServiceUrl = String.Format("{0}", url);
    }

    protected override void HandleResponse(TelreVo.Net.Request request)
    {
        if (request.OnResponse != null)
        {
            request.OnResponse(new TelreVo.Net.Response
            {
                Object = request.ResponseBytes
            });
        }


        if (!HasNextRequest())
        {
            StopMessagePumpThread();
        }
    }


    protected override long TimeOutTime
    {
        get
        {
            return 120000; // 120s 
        }
    }
}
