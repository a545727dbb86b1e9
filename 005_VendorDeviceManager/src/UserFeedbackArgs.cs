/*
 * Event data holding an integer-keyed map of feedback actions. The map is created empty and cannot
 * be replaced, so callers add entries to it. Event and request id strings are set separately.
 */
using System;
using System.Collections.Generic;
using DeviceEvent;

namespace VendorDeviceManager
{
    public class UserFeedbackArgs : EventArgs
    {
        public UserFeedbackArgs()
        {
            Feedback = new Dictionary<int, DeviceEvent.ActionType>();
        }

        public Dictionary<int, DeviceEvent.ActionType> Feedback { get; private set; }

        public string Event
        {
            get;
            set;
        }

        public string ReqId
        {
            get;
            set;
        }
    }
}
