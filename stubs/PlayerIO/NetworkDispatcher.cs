// Stand-in for the Player.IO client's network thread hand-off: callbacks and server messages are
// queued and run on the main thread from a hidden MonoBehaviour's Update, at the earliest on the
// frame after they were posted, as replies from a network would arrive.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PlayerIOClient
{
	internal class NetworkDispatcher : MonoBehaviour
	{
		struct Pending
		{
			public int frame;
			public Action action;
		}

		static NetworkDispatcher instance;
		static readonly List<Pending> queue = new List<Pending>();

		internal static void Post(Action action)
		{
			if (instance == null)
			{
				GameObject go = new GameObject("PlayerIO Dispatcher");
				UnityEngine.Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<NetworkDispatcher>();
			}
			queue.Add(new Pending { frame = Time.frameCount, action = action });
		}

		void Update()
		{
			// Only what was posted before this frame; anything posted while running waits a frame.
			try
			{
				PlayerIOClient.Server.GameServer.Tick();
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
			}
			int now = Time.frameCount;
			int n = 0;
			while (n < queue.Count && queue[n].frame < now)
			{
				n++;
			}
			if (n == 0)
			{
				return;
			}
			List<Pending> due = queue.GetRange(0, n);
			queue.RemoveRange(0, n);
			foreach (Pending p in due)
			{
				try
				{
					p.action();
				}
				catch (Exception e)
				{
					// As Unity does for an exception in a callback: log it and carry on with the rest.
					Debug.LogError(e.ToString());
				}
			}
		}

		void OnDestroy()
		{
			if (instance == this)
			{
				// The game that ran over this dispatcher is gone (a test starting the game again):
				// its queued replies and open connections go with it (closed on the server too).
				foreach (Connection c in PlayerIO.OpenConnections.ToArray()) c.Drop("The game ended");
				instance = null;
				queue.Clear();
			}
		}
	}
}
