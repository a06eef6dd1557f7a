/*
 * Returns every value of enum type T as a typed list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EnumUtils
{
	public static IList<T> GetValues<T>()
	{
		return (T[])Enum.GetValues(typeof(T));	//no boxing here
	}
}
