using System;
using System.Collections.Concurrent;
using System.Net;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
    /// <summary>
    /// A combination of Endpoint and Session ID that uniquely define a session.
    /// This is used as a key in a hash table.
    /// </summary>
    public class SessionKey
    {
        private EndPoint _endPoint;
        private UInt32 _sessionID;

        public SessionKey(EndPoint ep, UInt32 sid)
        {
            _endPoint = ep;
            _sessionID = sid;
        }

        public override string ToString()
        {
            return String.Format("{0},{1}", _sessionID, _endPoint);
        }

        public override int GetHashCode()
        {
            // The hash uses only the session ID. Keys that share an ID but differ in endpoint
            // collide and are told apart by Equals.
            return (int) _sessionID;
        }

        /// <summary>
        /// This is used by ConcurrentDictionary to compare two keys
        /// when looking for a match.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Types must match exactly, so a subclass instance never equals a SessionKey.
            if (this.GetType() != obj.GetType())
                return false;

            if (Object.ReferenceEquals(this, obj))
                return true;

            SessionKey other = (SessionKey)obj;

            // _endPoint must be non-null here, or this comparison throws NullReferenceException.
            return _endPoint.Equals(other._endPoint) && _sessionID == other._sessionID;
        }

    }
}
