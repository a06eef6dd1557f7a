/*
 * Pairs a success flag, false by default, with a Unity Object result that starts null.
 */
using UnityEngine;


public class DrAsyncOperation
{
	public bool		isOk = false;

	public Object	asset = null;
}
