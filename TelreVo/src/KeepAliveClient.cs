/*
 * Posts a KeepAlive message to the service about every 15 seconds, once Connection.Instance.Server
 * has a ServiceUrl. One static timer counts down by frame time, both while waiting and while a
 * post is in flight. The interval therefore runs from the start of each post: a 2 s post is
 * followed by the next about 13 s later.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Text;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;

public class KeepAliveClient: MonoBehaviour
{
    private const float KeepAliveIntervalSec = 15f;
    static float keepAliveTimer = 0; 

    private void Awake()
    {
        StartCoroutine(KeepAliveUpdate());
    }

    public static void Reset()
    {
        // A zero timer ends the current wait, so a post goes out on the next frame.
        keepAliveTimer =0;
    }

    private IEnumerator KeepAliveUpdate()
    {
        while (null == Connection.Instance || 
            (null == Connection.Instance.Server || String.IsNullOrEmpty(Connection.Instance.Server.ServiceUrl)))
        {
            yield return new WaitForEndOfFrame();
        }

        Dictionary<string, string> clientHeaders = new Dictionary<string, string>();

        string url = Connection.Instance.Server.ServiceUrl + "KeepAlive";
        string payloadJson = JSONWrapper.Serialize<KeepAlive>(new KeepAlive());
        byte[] payload = System.Text.Encoding.UTF8.GetBytes(payloadJson);

        while (true)
        {
            do
            {
                keepAliveTimer -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            } while (keepAliveTimer > 0f);
            // Adding instead of assigning carries over the overshoot: a timer at -0.02 becomes
            // 14.98.
            keepAliveTimer += KeepAliveIntervalSec;

            using (WWW www = new WWW(url, payload, clientHeaders))
            {
                if (!String.IsNullOrEmpty(www.error))
                {
                    continue;
                }
                while (!www.isDone)
                {
                    keepAliveTimer -= Time.deltaTime;

                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }
}
