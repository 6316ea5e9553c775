/*
 * Briefly becomes EventSystem.current for its own update, so several per-player event systems can
 * each run.
 */
using UnityEngine.EventSystems;

public class PlayerEventSystem : EventSystem
{
	protected override void Update()
	{
		if (!(this == null))
		{
			EventSystem current = EventSystem.current;
			EventSystem.current = this;
			base.Update();
			EventSystem.current = current;
		}
	}
}
