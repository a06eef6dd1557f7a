/*
 * Keeps one Goo per area id. Adding an existing id replaces its Goo, and unknown ids return null.
 */
using UnityEngine;

using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;

public class GooManager: Singleton<GooManager>
{
	private Dictionary<eAreaId, Goo> gooOverlays = new Dictionary<eAreaId, Goo>();
	
	public void AddArea(eAreaId areaId, Goo goo)
	{
		if (!gooOverlays.ContainsKey(areaId))
		{
			gooOverlays.Add (areaId, goo);
		}
		else gooOverlays[areaId] = goo;
	}
	
	public Goo GetArea(eAreaId areaId)
	{
		if (gooOverlays.ContainsKey(areaId))
		{
			return gooOverlays[areaId];
		}
		else return null;
	}
}
