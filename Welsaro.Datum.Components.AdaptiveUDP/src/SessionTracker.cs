/*
 * Keeps one Session per SessionKey and creates it on the first GetSession call for an endpoint and
 * session ID. Both methods lock the tracker, so lookups and cleanup do not interleave.
 */
using System.Net;
using System.Collections.Generic;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
	public class SessionTracker
	{
		private Dictionary<SessionKey,Session> _sessions;
		
		public SessionTracker ()
		{
			_sessions = new Dictionary<SessionKey, Session>();
		}
		
		public Session GetSession(EndPoint ep, uint sid)
		{
			Session retSess;
			
			lock(this)
			{
				SessionKey sk = new SessionKey(ep,sid);
				
				if(! _sessions.ContainsKey(sk))
				{
					_sessions.Add(sk,new Session(sk));
				}
				
				retSess = _sessions[sk];
			}
			
			return retSess;
		}
		
		public void RemoveOldSessions()
		{
			lock(this)
			{
				// Expired entries are gathered first because removing from a Dictionary while
				// enumerating it throws.
				List<KeyValuePair<SessionKey,Session>> bucket = new List<KeyValuePair<SessionKey,Session>>();
				foreach(KeyValuePair<SessionKey,Session> kp in _sessions)
				{
					if(kp.Value.Expired)
					{
						bucket.Add(kp);
					}
				}
				
				foreach(KeyValuePair<SessionKey,Session> kp in bucket)
				{
					_sessions.Remove(kp.Key);
					kp.Value.Dispose();
				}
			}
		}
	}
}
