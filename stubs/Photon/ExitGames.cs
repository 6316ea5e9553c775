// Stand-in for Photon's ExitGames.Client.Photon types (Photon3Unity3D, not available here): the property table, the
// received event and the send options, as plain in-process values (nothing is serialised; values stay boxed as given).
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Property table of rooms and players. Reading a missing key gives null instead of throwing.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }

        internal Hashtable Copy()
        {
            var copy = new Hashtable();
            foreach (var pair in this) copy.Add(pair.Key, pair.Value);
            return copy;
        }

        /// <summary>Photon's property update rule: a null value removes the key, any other value replaces it.</summary>
        internal void Merge(Hashtable changes)
        {
            foreach (var pair in changes)
            {
                if (pair.Value == null) Remove(pair.Key);
                else base[pair.Key] = pair.Value;
            }
        }
    }

    /// <summary>An event as it reaches an IOnEventCallback: its code, the actor number that raised it, and its content.</summary>
    public class EventData
    {
        public byte Code { get; set; }
        public int Sender { get; set; }
        public object CustomData { get; set; }
    }

    /// <summary>How an event is sent. In process every event arrives, in the order each sender raised them.</summary>
    public struct SendOptions
    {
        public bool Reliability;

        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
        public static readonly SendOptions SendUnreliable = new SendOptions { Reliability = false };
    }
}
