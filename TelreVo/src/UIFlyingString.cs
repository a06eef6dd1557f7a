/*
 * Creates a floating text element from the board's flying-string prefab at a given position and
 * sets its text. The second overload also sets the TextMesh character size before setting the
 * text.
 */
using UnityEngine;

public class UIFlyingString : UIStageElement
{
	public UITextMeshShadow content;

	public static UIFlyingString Create(string inner, Vector3 fromPosition)
	{
		UIFlyingString flyingString = TelreVo.Stage.Current.AddElement(TelreVo.BoardVfx.Instance.flyingString, fromPosition, new object[0]) as UIFlyingString;
		flyingString.content.SetText(inner);
		return flyingString;
	}

	public static UIFlyingString Create(string inner, Vector3 from, float size)
	{
		UIFlyingString flyingString = TelreVo.Stage.Current.AddElement(TelreVo.BoardVfx.Instance.flyingString, from, new object[0]) as UIFlyingString;
		// The size is applied to the TextMesh component on the content object.
		flyingString.content.GetComponent<TextMesh>().characterSize = size;
		flyingString.content.SetText(inner);
		return flyingString;
	}
}
