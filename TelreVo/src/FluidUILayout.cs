/*
 * Holds layout data for UI elements as one list of element transforms per orientation, landscape
 * and portrait. SyncOtherOrientation treats the current orientation's list as the reference. It
 * makes each other orientation's list hold the same set of entries, copying new ones so no
 * instance is shared, and then re-sorts that list by key and index.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FluidUILayout : ScriptableObject
{
	public List<Configuration> config;

	public FluidUILayout()
	{
		config = new List<Configuration>();

		config.Add(new Configuration{orientation = DeviceOrientation.LandscapeLeft} );
		config.Add(new Configuration{orientation = DeviceOrientation.Portrait} );
	}
	
	public void SyncOtherOrientation(DeviceOrientation curOrientation)
	{
		Configuration control = config.Find( c => c.orientation == curOrientation);
		if(control == null)	return;

		foreach(var c in config)
		{
			if(c.orientation == control.orientation)
				continue;

			List<ElementTransform> _add = new List<ElementTransform>();
			List<ElementTransform> _remove = new List<ElementTransform>();
			// Items in _remove are dropped from c and copies of items in _add are appended, so
			// entries in neither list keep c's own offsets, rotation and scale.
			Configuration.GetDifference(control, c, _add, _remove);
			{
				foreach(var item in _remove)
				{
					c.elements.Remove(item);
				}

				foreach(var item in _add)
				{
					var newItem = new ElementTransform(item);
					c.elements.Add(newItem);
				}
				c.elements.Sort(new ElementTransform_SortByKey()) ;
			}
		}
	}
}


[System.Serializable]
public class CustomElementProperty
{
	public enum Property
	{
		exSprite_CustomSize,

		uiBorderFullScreen_Rotated,

		uiEntity_OrientationChanged,

		uiGrid_VerticalAligned,

		COUNT
	}

	public Property id;
	public Vector3 genericVector;
}

public class ElementTransform_SortByKey: IComparer<ElementTransform>
{
	public int Compare(ElementTransform a, ElementTransform b)
	{
		// Compares key plus index text ordinally, so key "btn" with index 10 sorts before the same
		// key with index 2 ("btn10" < "btn2").
		return string.CompareOrdinal(a.key + a.index.ToString(),
		                             b.key + b.index.ToString());
	}
}


[System.Serializable]
public class ElementTransform
{
	public string key;
	public int index;
	public Vector3 localOffset;
	public Vector3 rotation;
	public Vector3 scale;
	public List<CustomElementProperty> custom;
	public int anchorIndex = -1;
	
	public ElementTransform(string name)
	{
		key = name;
		custom = new List<CustomElementProperty>();
		anchorIndex = -1;
	}
	
	/// <summary>
	/// Copies every field and creates new CustomElementProperty objects, so editing the copy's
	/// custom list leaves the source unchanged.
	/// </summary>
	public ElementTransform(ElementTransform other_ele)
	{
		key = other_ele.key;
		index = other_ele.index;
		localOffset = other_ele.localOffset;
		rotation = other_ele.rotation;
		scale = other_ele.scale;
		anchorIndex = other_ele.anchorIndex;
		custom = new List<CustomElementProperty>();
		foreach(var item in other_ele.custom)
		{
			CustomElementProperty c = new CustomElementProperty();
			c.id = item.id;
			c.genericVector = item.genericVector;
			custom.Add(c);	
		}
	}
}
