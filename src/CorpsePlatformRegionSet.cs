using UnityEngine;


// this class lets the corpse platform know when it's over valid ground
public class CorpsePlatformRegionSet : VALVAVELBehaviour
{
	private static CorpsePlatformRegionSet _cache;

	private Bounds2D[] _bounds;


	void Awake()
	{
		// Only one region set is tracked at a time; a second instance replaces the first, and
		// destroying either clears it.
		_cache = this;
		_bounds = GetComponents<Bounds2D>();
	}

	void OnDestroy()
	{
		_cache = null;
	}

	// checks if the point is inside any of our collision boundaries
	// if we don't have any to check, then just return true
	public static bool PointInside(Vector3 pt)
	{
		// With no region set in the scene, every point counts as valid ground.
		if (null == _cache)
			return true;

		foreach (Bounds2D bounds in _cache._bounds)
		{
			if (bounds.Contains(pt))
				return true;
		}

		return false;
	}
}
