/*
 * Serves repeated URLs from memory. The first response bytes for each URL are stored, and a later
 * dequeued request for that URL gets them and its callback at once, without a network call.
 */
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Net;

public class CacheDataClient : DataClient
{
    Dictionary<string, byte[]> dictCache = new Dictionary<string, byte[]>();

    public CacheDataClient() : base()
    {

    }

    protected override TelreVo.Net.Request GetNextRequest()
    {
        Request request = base.GetNextRequest();

        if( request != null && dictCache.ContainsKey(request.Url) )
        {
            request.ResponseBytes = dictCache[request.Url];
            base.HandleResponse( request );
            // Returning null leaves the pump idle for this frame; the next request is taken on a
            // later frame.
            return null;
        }

        return request;
    }

    protected override void HandleResponse(TelreVo.Net.Request request)
    {
        if(!dictCache.ContainsKey(request.Url)) {
            dictCache.Add(request.Url, request.ResponseBytes);
        }

        base.HandleResponse(request);
    }
}
