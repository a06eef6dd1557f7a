/*
 * Holds the color tables and sprite-name suffixes for each element. Each getter casts the
 * eElementTypeId to int and indexes its table directly, so every six-entry table must follow the
 * enum's value order. An id of 6 or more throws IndexOutOfRangeException.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

public class ElementColor
{
	/// <summary>
	/// Channels are written as 0–255 values divided by 255 to give Unity's 0–1 floats. Index 0 is
	/// plain white.
	/// </summary>
	public static Color[] ElementColors = { 	Color.white,
												new Color(237/255.0f, 0 / 255.0f, 8 / 255.0f),
												new Color(118/255.0f, 203/255.0f, 12/255.0f),
												new Color(47/255.0f, 131/255.0f, 253/255.0f),
												new Color(157/255.0f, 	67/255.0f, 225/255.0f),
												new Color(255/255.0f, 170/255.0f, 0/255.0f)

											};	

	/// <summary>
	/// Holds a darker shade for each element, in the same index order as ElementColors.
	/// </summary>
	public static Color[] DarkElementColors = { 	Color.grey,
												new Color(210/255.0f, 0 / 255.0f, 9 / 255.0f),
												new Color(66/255.0f, 161/255.0f, 7/255.0f),
												new Color(14/255.0f, 76/255.0f, 177/255.0f),
												new Color(120/255.0f, 50/255.0f, 175/255.0f),
												new Color(212/255.0f, 123/255.0f, 21/255.0f)

											};	

	public static Color[] WrapperColors = {	Color.white,
											new Color(255 / 255.0f, 5 / 255.0f, 13 / 255.0f),
		                                   	new Color(137/255.0f, 223/255.0f, 30/255.0f),
		                                   	new Color(40/255.0f, 123/255.0f, 253/255.0f),
		                                   	new Color(165/255.0f, 	71/255.0f, 231/255.0f),
		                                  	new Color(254/255.0f, 181/255.0f, 52/255.0f)
											};	
											
	public static Color[] WrapperTextColors = {	Color.white,
											new Color(255 / 255.0f, 145 / 255.0f, 36 / 255.0f),
		                                   	new Color(136/255.0f, 233/255.0f, 16/255.0f),
		                                   	new Color(48/255.0f, 231/255.0f, 253/255.0f),
		                                   	new Color(234/255.0f, 	121/255.0f, 255/255.0f),
		                                  	new Color(255/255.0f, 195/255.0f, 	75/255.0f)
											};	

	//for color picker
	public static Color[] HSLColor = { 
			new Color(0/360f,    	0/100f, 65/100f),	//White									
			new Color(0/360f,    	84/100f, 50/100f),	//Red									
			new Color(93/360f,      	84/100f, 43/100f),	//Green		
			new Color(214/360f,    	84/100f, 50/100f),	//Blue		
			new Color(269/360f,   	84/100f, 50/100f),	//Purple								
			new Color(43/360f,     	100/100f, 52/100f),	//Orange		
												};								
	
	/// <summary>
	/// Packs hue in degrees and saturation and lightness in percent into a Color's r, g and b as
	/// 0–1 values. Lightness is remapped from 0–100 to 0.5–1, so (180, 50, 0) gives (0.5, 0.5, 0.5)
	/// and l = 100 gives 1.
	/// </summary>
	public static Color NormalizeHSLColor(float h, float s, float l)
	{
		return new Color(h/360, s/100, (l/100+1)*0.5f);
	}
	
	public static Color GetElementColor(eElementTypeId ele_type)
	{
		return ElementColors[(int)ele_type];
	}
	
	public static Color GetDarkElementColor(eElementTypeId ele_type)
	{
		return DarkElementColors[(int)ele_type];
	}

	public static Color GetWrapperColor(eElementTypeId ele_type)
	{
		return WrapperColors[(int)ele_type];
	}

	public static Color GetWrapperTextColor(eElementTypeId ele_type)
	{
		return WrapperTextColors[(int)ele_type];
	}
	
	/// <summary>
	/// The returned Color holds hue, saturation and lightness in its r, g and b fields, not RGB.
	/// </summary>
	public static Color GetHSLColor(eElementTypeId ele_type)
	{
		return HSLColor[(int)ele_type];
	}	

	/// <summary>
	/// Appends a color word to baseName for the five listed element types, so ETY_WATER with "gem_"
	/// gives "gem_blue". Any other id returns an empty string.
	/// </summary>
	public static string GetElementSpriteName(eElementTypeId ele_type, string baseName)
	{
		string result = string.Empty;
		switch(ele_type)
		{
			case eElementTypeId.ETY_WATER: result = baseName + "blue"; break;
			case eElementTypeId.ETY_TREE: result = baseName + "green"; break;
			case eElementTypeId.ETY_FIRE: result = baseName + "red"; break;
			case eElementTypeId.ETY_LIGHT: result = baseName + "orange"; break;
			case eElementTypeId.ETY_DARK: result = baseName + "purple"; break;
		}
		return result;
	}

}
