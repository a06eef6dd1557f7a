/*
 * Declares what a custom-event receiver must provide: validating, receiving and subscribing to
 * named events, registering itself, and listing its event groups.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio {
    public interface ICustomEventReceiver {
        void CheckForIllegalCustomEvents();
        void ReceiveEvent(string customEventName, Vector3 originPoint);
        bool SubscribesToEvent(string customEventName);
        void RegisterReceiver();
        void UnregisterReceiver();

        IList<AudioEventGroup> GetAllEvents();
    }
}
