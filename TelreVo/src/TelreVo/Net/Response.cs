/*
 * Data carriers for the request queue. A Request holds the target, payload, callbacks and flags
 * the clients read, and it receives the response bytes. A Response wraps what a callback is given.
 */
using System;
using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo.Net {
    public class Request {
        public Request() {
            ErrorFlushRequest = true;
            IgnoreFailRequest = false;
        }

        public bool HttpGet { get; set; }
        public string Url { get; set; }
        public object Payload { get; set; }
        public ResponseCallback OnResponse { get; set; }
        public ErrorCallback OnError { get; set; }
        public bool ErrorFlushRequest { get; set; }
        public bool ResetKeepAliveTimer { get; set; }
        public bool IgnoreFailRequest { get; set; }
        public Type ResponseType { get; set; }
        public byte[] ResponseBytes { get; set; }

        /// <summary>
        /// Matched against BaseClient's sorted cancellation list; GetRequestId supplies increasing
        /// values.
        /// </summary>
        public long RequestId { get; set; }
    }

    public class Response {
        public Response() {}

        public object Object { get; set; }
        public long RequestId { get; set; }
    }
}
