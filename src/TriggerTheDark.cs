/*
 * Tells each DarkSensitive that enters or leaves the trigger about the change, and tracks those
 * inside so SwitchOff can release them all at once. A static cache of every zone's XY bounds lets
 * PointInDarkness test a position without physics.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Collider))]
public class TriggerTheDark : VALVAVELBehaviour
{
	private List<DarkSensitive> sensitives = new List<DarkSensitive>();
	
	public void SwitchOff()
	{
		foreach (DarkSensitive s in sensitives)
		{
			// Skips entries that were destroyed while still listed.
			if (null == s)
				continue;
			
			s.LeaveDarkSpace();
		}
		
		sensitives = new List<DarkSensitive>();
	}
	
	// On trigger enter we tell the sensor that we're in a dark space
	void OnTriggerEnter(Collider col)
	{
		DarkSensitive sensor = col.GetComponent<DarkSensitive>();
		if (null == sensor)
			return;
		
		sensor.EnterDarkSpace();
		if (!sensitives.Contains(sensor))
		{
			sensitives.Add(sensor);
		}
	}
	
	void OnTriggerExit(Collider col)
	{
		DarkSensitive sensor = col.GetComponent<DarkSensitive>();
		if (null == sensor)
			return;
		
		sensor.LeaveDarkSpace();
		if (sensitives.Contains(sensor))
		{
			sensitives.Remove(sensor);
		}
	}

	/// <summary>
	/// Empty until CacheDarknessZones runs, and cleared by SceneLevelRootUnload; while it is null,
	/// PointInDarkness returns false.
	/// </summary>
	private static Rect[] _allDarknessCache = null;
	public static void CacheDarknessZones()
	{
		var list = new List<Rect>();
		var darkZones = FindObjectsOfType(typeof(TriggerTheDark)) as TriggerTheDark[];
		foreach(var darkZone in darkZones)
		{
			// Only x and y of the collider bounds are kept. For min (2,3) and size (4,1), the
			// rectangle spans x 2 to 6 and y 3 to 4, and any z passes.
			list.Add(new Rect(
				darkZone.collider.bounds.min.x, 
				darkZone.collider.bounds.min.y, 
				darkZone.collider.bounds.size.x, 
				darkZone.collider.bounds.size.y));
		}
		_allDarknessCache = list.ToArray();
	}
	
	public static bool PointInDarkness(Vector3 pt)
	{
		if (_allDarknessCache == null)
		{
			return false;
		}
		
		foreach (Rect r in _allDarknessCache)
		{
			if (r.Contains(pt))
			{
				return true;
			}
		}
		
		return false;
	}
	
	private void SceneLevelRootUnload()
	{
		_allDarknessCache = null;
	}
}
