using UnityEngine;

/// <summary>
/// Text popup on the board. Its motion comes from the base element prefab.
/// </summary>
public class UIFlyingString : UIStageElement
{
	public UITextMeshShadow content;

	public static UIFlyingString Create(string inner, Vector3 fromPosition)
	{
		UIFlyingString uIFlyingString = TelreVo.Stage.Current.AddElement(TelreVo.BoardVfx.Instance.flyingString, fromPosition, new object[0]) as UIFlyingString;
		uIFlyingString.content.SetText(inner);
		return uIFlyingString;
	}

	public static UIFlyingString Create(string inner, Vector3 from, float size)
	{
		UIFlyingString uIFlyingString = TelreVo.Stage.Current.AddElement(TelreVo.BoardVfx.Instance.flyingString, from, new object[0]) as UIFlyingString;
		// characterSize needs a TextMesh on the content object.
		uIFlyingString.content.GetComponent<TextMesh>().characterSize = size;
		uIFlyingString.content.SetText(inner);
		return uIFlyingString;
	}
}
