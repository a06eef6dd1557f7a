// Stands in for the web view plug-in's WebViewObject: keeps (and prints) the page address, margins and visibility; no page is shown or run, its script's messages come from the host.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	private Action<string> callback;
	private string url;
	private bool visibility;
	private int left, top, right, bottom;

	/// <summary>
	/// The callback gets the messages of the page's script; no page runs here, so only those the host hands over (SendFromPage) come.
	/// </summary>
	public void Init(Action<string> cb)
	{
		callback = cb;
	}

	/// <summary>
	/// A message of the page's script, as the host hands it over.
	/// </summary>
	public void SendFromPage(string msg)
	{
		if (callback != null)
			callback(msg);
	}

	public void LoadURL(string url)
	{
		this.url = url;
		Debug.Log("Web view loads " + url);
	}

	public void EvaluateJS(string js)
	{
	}

	public void SetMargins(int left, int top, int right, int bottom)
	{
		this.left = left;
		this.top = top;
		this.right = right;
		this.bottom = bottom;
	}

	public void SetVisibility(bool v)
	{
		visibility = v;
	}
}
