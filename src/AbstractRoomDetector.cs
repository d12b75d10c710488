/*
 * Tracks which rooms overlap this object's bounds each physics tick and tells a room once when the
 * overlap starts and once when it ends. Subclasses supply the bounds by overriding computeBounds,
 * which runs before the room test every tick. The set of rooms hit last tick is kept so that enter
 * and exit calls fire only on changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Bounds2D))]
public abstract class AbstractRoomDetector : VALVAVELBehaviour
{
	private HashSet<Room> _visibleRoomsCache;

	public Bounds2D bounds
	{
		get;
		private set;
	}

	private void Start()
	{
		this._visibleRoomsCache = new HashSet<Room>();
		this.bounds = base.GetComponent<Bounds2D>();
	}

	protected abstract void computeBounds();

	private void FixedUpdate()
	{
		if (SceneLevelRoot.Instance == null)
		{
			return;
		}
		this.computeBounds();
		HashSet<Room> hashSet = new HashSet<Room>();
		if (SceneLevelRoot.Instance == null || SceneLevelRoot.Instance.AllRooms == null)
		{
			return;
		}
		foreach (Room room in SceneLevelRoot.Instance.AllRooms)
		{
			bool flag = room.Intersect(this.bounds);
			if (flag)
			{
				hashSet.Add(room);
				if (!this._visibleRoomsCache.Contains(room))
				{
					room.NotifyEnterRoom();
				}
			}
			else if (this._visibleRoomsCache.Contains(room))
			{
				room.NotifyExitRoom();
			}
		}
		// The new set replaces the cache rather than being merged into it, so a room that stops
		// overlapping gets one exit call and is then forgotten.
		this._visibleRoomsCache = hashSet;
	}
}
