/*
 * Carries a device event's ID, name and timestamp, which are set once by internal code and are
 * read-only to other callers.
 */
using System;

namespace ELSARO.Events
{
    public class DeviceEventArgs
    {
        public String ID { get; private set; }
        public String Name { get; private set; }
        public UInt64 Timestamp { get; private set; }

        internal DeviceEventArgs(String id, String name, UInt64 timestamp)
        {
            this.ID = id;
            this.Name = name;
            this.Timestamp = timestamp;
        }
    }
}
