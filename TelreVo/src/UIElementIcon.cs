/*
 * Draws an element icon and its oval background from atlases. Set picks the icon by element and
 * selection: a selected icon with an extra atlas and a suffix reads name+extra from that atlas,
 * any other selected icon uses the "_active" name, and an unselected one uses the plain name
 * tinted by element color. SetBackground picks the oval.
 */
using TelreVo.Game.Shared;
using UnityEngine;


public class UIElementIcon : MonoBehaviour
{
	public ex3DSprite background;
	public ex3DSprite sprite;
	public exAtlas atlas;
	public exAtlas bgAtlas;
	public exAtlas extraAtlas; // 배틀진입창에서 선택된요소와 선택안된요소에 그림이 달라 요소엘립스가 세벌씩필요해 따로 아틀라스를 추가함


	public eElementTypeId elementType {get;set;}
	
	public void Set(eElementTypeId ele_type, bool is_selected, bool is_locked = false, float color_adjust = 1f, string extra = "")
	{
		this.elementType = ele_type;
		
		this.SetBackground(ele_type, is_locked);
		
		if (null != this.sprite)
		{
			var name = ElementColor.GetElementSpriteName(ele_type, "icon_");
			exTextureInfo texture = null;
			if (is_selected) 
			{
				// 배틀진입창에서 선택된요소와 선택안된요소에 그림이 달라 요소엘립스가 세벌씩필요해 따로 아틀라스를 추가함
				if (null != this.extraAtlas && !string.IsNullOrEmpty(extra))
				{
					// If the extra atlas lacks this name, the main atlas is searched with the same
					// suffixed name, not "_active".
					name += extra;
					texture = this.extraAtlas.GetTextureInfoByName(name);
				}
				else
				{
					name += "_active";	
				}
			}

			if(null == texture)
			    texture = this.atlas.GetTextureInfoByName(name);
			 
			this.sprite.textureInfo = texture;
			
			if (is_selected) {
				this.sprite.color = Color.white;
			} else {
				// An unselected icon is tinted by the element color scaled by color_adjust, with
				// alpha forced to 1. For example, 0.5 halves the RGB values.
				var color = ElementColor.GetElementColor(ele_type);
				color = color * color_adjust;
				color.a = 1f;
				this.sprite.color = color;
			}
		}	
	}
	
	public void SetBackground(eElementTypeId ele_type, bool is_locked, string name_idx_str = "")
	{
		this.elementType = ele_type;

		if (null != this.background && null != this.bgAtlas)
		{
			var name = "bg_oval_bento_white" + name_idx_str;
			
			// Unlocked uses the element's own oval in white; locked uses the white oval tinted
			// with the dark element color.
			if (false == is_locked) 
			{
				name = ElementColor.GetElementSpriteName(ele_type, "bg_oval_bento_") + name_idx_str;
				this.background.color = Color.white;
			} 
			else 
			{
				var color = ElementColor.GetDarkElementColor(ele_type);
				this.background.color = color;
			}

			this.background.textureInfo = this.bgAtlas.GetTextureInfoByName(name);
		}	
	}
}
