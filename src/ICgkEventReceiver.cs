/*
 * Contract for objects that receive named custom events along with a world-space origin, report
 * which event names they subscribe to, and register or unregister themselves.
 */
using UnityEngine;

public interface ICgkEventReceiver
{
	void CheckForIllegalCustomEvents();

	void ReceiveEvent(string customEventName, Vector3 eventOrigin);

	bool SubscribesToEvent(string customEventName);

	void RegisterReceiver();

	void UnregisterReceiver();
}
