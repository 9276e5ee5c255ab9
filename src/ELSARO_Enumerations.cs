/*
* Non-Docu class
*/
using System;
using System.Collections.Generic;
using System.Collections;

namespace ELSARO
{
    /*
     * Generic enumeration class...
     */
    class Bgapi2Enumerations<TValue> : IEnumerator
    {
        /// <summary>
        /// The dictionary being walked. Only its reference is stored, so this walks the list's live
        /// entries, and changing that dictionary mid-walk makes MoveNext throw.
        /// </summary>
        public Dictionary<string, TValue> _enum;

        /// <summary>
        /// Dictionary's enumerator is a struct, so this field must stay writable: MoveNext advances
        /// it in place, and a readonly field would hand each call a fresh copy that never moves on.
        /// </summary>
        public Dictionary<string, TValue>.Enumerator it_enum;

        public bool MoveNext()
        {
            return it_enum.MoveNext();
        }

        public void Reset()
        {
            // Takes a fresh enumerator from _enum, placed before the first entry, so the next
            // MoveNext starts over.
            it_enum = _enum.GetEnumerator();
        }

        object IEnumerator.Current
        {
            get
            {
                // The non-generic path yields the boxed KeyValuePair<string, TValue>, not the bare
                // value that the typed Current returns.
                return it_enum.Current;
            }
        }

        /*
         * Just tweaked generic type to be a single value, returns it...
         */
        public TValue Current
        {
            get
            {
                try
                {
                    // Reads the value by looking up the current entry's key in _enum rather than
                    // taking it from the pair.
                    return (_enum[it_enum.Current.Key]);
                }
                catch (IndexOutOfRangeException)
                {
                    TValue val = default(TValue);
                    return val;
                }
            }
        }

        /// <summary>
        /// Leaves both fields unset; each derived constructor must assign _enum before calling
        /// GetEnumerator on it.
        /// </summary>
        public Bgapi2Enumerations()
        {

        }
    }

    /*
     * Concrete enumeration class for the system list...
     */
    sealed class SystemListEnumeration : Bgapi2Enumerations<System>
    {
        internal SystemListEnumeration(Dictionary<string, System> _collection)
        {
            _enum = _collection;
            // The enumerator starts before the first entry, so a caller must call MoveNext before
            // reading Current.
            it_enum = _enum.GetEnumerator();
        }
    }

    /*
     * Concrete enumeration class for the interface list...
     */
    sealed class InterfaceListEnumeration : Bgapi2Enumerations<Interface>
    {
        internal InterfaceListEnumeration(Dictionary<string, Interface> _collection)
        {
            _enum = _collection;
            it_enum = _enum.GetEnumerator();
        }
    }

    /*
     * Concrete enumeration class for the device list...
     */
    sealed class DeviceListEnumeration : Bgapi2Enumerations<Device>
    {
        internal DeviceListEnumeration(Dictionary<string, Device> _collection)
        {
            _enum = _collection;
            it_enum = _enum.GetEnumerator();
        }
    }


    /*
     * Concrete enumeration class for the datastream list...
     */
    sealed class DatastreamListEnumeration : Bgapi2Enumerations<DataStream>
    {
        internal DatastreamListEnumeration(Dictionary<string, DataStream> _collection)
        {
            _enum = _collection;
            it_enum = _enum.GetEnumerator();
        }
    }

    /*
    * Concrete enumeration class for the buffer list...
    */
    sealed class BufferListEnumeration : Bgapi2Enumerations<Buffer>
    {
        internal BufferListEnumeration(Dictionary<string, Buffer> _collection)
        {
            _enum = _collection;
            it_enum = _enum.GetEnumerator();
        }
    }
    
}
