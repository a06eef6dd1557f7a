/*
 * Text helpers for ordinal suffixes, localized countdown strings and fitting text into a Unity
 * TextMesh. The wrap, trim and width methods get each character's width in one of two ways: for
 * dynamic fonts they render the character alone and read the renderer bounds, and otherwise they
 * look it up in the font's glyph table. They keep the widths in hashtables from GameData, so later
 * calls skip measuring.
 */
using UnityEngine;
using System;
using System.Collections;

public class StringUtils
{
	private static string[] suffixes = new string[]{
		"st","nd","rd","th"
	};

	/// <summary>
	/// The last digit alone decides from 21 up. So 1 gives 1st, 11 clamps index 10 to 3 for 11th,
	/// 21 gives 21st and 22 gives 22nd.
	/// </summary>
	public static string AppendNumericOrdinals(int iRank)
	{
		string suffix = suffixes[Mathf.Clamp(iRank-1 >= 20 ? (iRank-1) % 10 : iRank-1,0,suffixes.Length-1)];
		return iRank + suffix;
	}

	/// <summary>
	/// Shows at most two units, largest first: days and hours only when nonzero, then minutes and
	/// seconds until two are shown. With no symbols, values under 10 get a leading zero, so 2h 5m
	/// 7s with sp ":" gives "02: 05". With symbols, 1 day 0h 30m gives days then minutes.
	/// </summary>
	public static string FormatTimeString(System.TimeSpan ts, string sp = "", bool addSymbol = true)
	{
		string returnStr = string.Empty;
		TelreVo.Localization loc = GameData.Instance.Localization;
		int showCount = 0;
		if( ts.Days > 0 )
		{
			returnStr += ts.Days.ToString();
			if( addSymbol )
				returnStr += loc.Get( TelreVo.Game.Shared.eLocalizationId.UI_TIME_DAY );
			returnStr += sp + " ";
			showCount++;
		}
		if( ts.Hours > 0 )
		{
			if( ts.Hours < 10 && !addSymbol )
				returnStr += "0";
			returnStr += ts.Hours.ToString();
			if( addSymbol )
				returnStr += loc.Get( TelreVo.Game.Shared.eLocalizationId.UI_TIME_HOURS );
			showCount++;
			if( showCount < 2 )
				returnStr += sp + " ";
		}
		if( showCount >= 2 )
			return returnStr;

		if( ts.Minutes >= 0 )
		{
			if( ts.Minutes < 10 && !addSymbol )
				returnStr += "0";
			returnStr += ts.Minutes.ToString();
			if( addSymbol )
				returnStr += loc.Get(TelreVo.Game.Shared.eLocalizationId.UI_TIME_MINUTES );
			showCount++;
			if( showCount < 2 )
				returnStr += sp + " ";
		}
		if( showCount >= 2 )
			return returnStr;

		if( ts.Seconds < 10 && !addSymbol )
			returnStr += "0";
		returnStr += ts.Seconds.ToString();
		if( addSymbol )
			returnStr += loc.Get(TelreVo.Game.Shared.eLocalizationId.UI_Countdown_Second );
		showCount++;

		return returnStr;
	}
	
	/// <summary>
	/// Measures each distinct non-space character by rendering it alone and reading the renderer
	/// width. Characters already in dict, or measuring zero, are skipped, and textMesh is left
	/// showing the last character measured.
	/// </summary>
	public static void StringWidthToDict(Hashtable dict, TextMesh textMesh, string str)
	{
		Renderer rend = textMesh.renderer;
		
		char[] charList = str.ToCharArray();
		foreach( char c in charList )
		{
			if( c == ' ' ) continue;
			if( dict.ContainsKey(c) ) continue;
			
			textMesh.text = string.Empty + c;
			float charWidth = rend.bounds.size.x;
			if( charWidth <= 0f ) continue;
			
			dict.Add(c, charWidth);
		}
	}
	
	/// <summary>
	/// Greedy word wrap. textWidth holds the width of words already placed on the current line, and
	/// lineWidth the width of the word being built in textLine. With width 10 and glyphs 1 wide,
	/// "hello world" places "hello " (6) and builds "worl" (10). The overflowing 'd' then moves the
	/// whole word down, giving "hello \nworld".
	/// </summary>
	public static string StringWrap(TextMesh textMesh, string str, float width, bool isAllowDash, bool isDynamicFont = true)
	{
		if( string.IsNullOrEmpty(str) )
			return str;
		if( textMesh == null )
			return string.Empty;
		if( textMesh.font.name == "Arial" )
			isDynamicFont = true;
		
		string oriText = textMesh.text;
		string returnStr = string.Empty;
		char[] charList = str.ToCharArray();
		Renderer rend = null;
		Hashtable fontCache = null;
		if( GameData.Instance != null )
		{
			if( isDynamicFont )
			{
				rend = textMesh.renderer;
				fontCache = GameData.Instance.GetFontCache(textMesh.font.name, textMesh.fontSize, textMesh.characterSize, textMesh.fontStyle);
				
				// The space width is the width of "a a" minus two widths of "a". Its presence in
				// the cache marks the table as seeded. The object and renderer are switched on
				// before any bounds are read.
				if( !fontCache.Contains(' ') )
				{
					textMesh.gameObject.SetActive(true);
					rend.enabled = true;
					
					textMesh.text = "a";
					float charWidth = rend.bounds.size.x;
					if( charWidth == 0f ) return str;
					
					textMesh.text = "a a";
					float spaceWidth = rend.bounds.size.x - 2 * charWidth;		
					fontCache.Add(' ', spaceWidth);
					if( !fontCache.Contains('a') )
						fontCache.Add('a', charWidth);
				}
			}
			else
			{
				fontCache = GameData.Instance.GetFontCache(textMesh.font.name, 0);
			}
		}
		else
		{
			fontCache = new Hashtable();
			rend = textMesh.renderer;
		}
		
		
		string textLine = string.Empty;
		float textWidth = 0;
		float lineWidth = 0;
		char ch;
		CharacterInfo[] fontCharInfo = textMesh.font.characterInfo;
		for( int i = 0; i < charList.Length; i++ )
		{
			float charWidth = 0;
			ch = charList[i];
			// Punctuation and '^' never start a break, so they stay on the line even when they
			// overflow it.
			bool isNoNeedToBack = char.IsPunctuation(ch) || ch == '^';
			
			if( fontCache.ContainsKey(ch) )
			{
				charWidth = (float)fontCache[ch];
			}
			else if( isDynamicFont )
			{
				textMesh.text = string.Empty + ch;
				charWidth = rend.bounds.size.x;
				if( charWidth > 0 )
					fontCache.Add(ch, charWidth);
			}
			else
			{
				charWidth = 0f;
				for( int j = 0; j < fontCharInfo.Length; j++ )
				{
					CharacterInfo info = fontCharInfo[j];
					if( info.index == ch )
					{
						charWidth = info.width;
						break;
					}
				}
				if( charWidth > 0 )
					fontCache.Add(ch, charWidth);
			}
			
			if( !isDynamicFont ) {
				// Glyph-table widths are cached unscaled and multiplied by characterSize / 10 on
				// each use. Rendered widths already carry the mesh's size.
				charWidth *= textMesh.characterSize / 10;
			}
			
			if( !isNoNeedToBack && (textWidth + lineWidth + charWidth) > width )
			{
				// A word that fills the line by itself is split mid-word, with a dash when
				// isAllowDash is set and the piece is not blank. Otherwise the newline goes before
				// the pending word, which carries on to the next line.
				if( textWidth == 0 )
				{
					if( isAllowDash && !string.IsNullOrEmpty(textLine.Trim()) )
						returnStr = returnStr + textLine + "-\n";
					else
						returnStr = returnStr + textLine + "\n";
					textLine = string.Empty + ch;
					lineWidth = charWidth;
				}
				else
				{
					returnStr += "\n";
					textWidth = 0;
					textLine = textLine + ch;
					lineWidth += charWidth;
				}
			}
			else
			{
				textLine = textLine + ch;
				lineWidth += charWidth;
				
				// A space ends the word. The word is placed together with its space, and its width
				// joins textWidth.
				if( ch == ' ' )
				{	
					returnStr += textLine;
					textWidth += lineWidth;
					lineWidth = 0;
					textLine = string.Empty;
				}
				// An explicit newline resets both widths, but it stays in textLine until the next
				// space or the end of the string.
				if( ch == '\n' )
				{
					textWidth = 0;
					lineWidth = 0;
				}
			}
		}
		
		if( !string.IsNullOrEmpty(textLine) )
			returnStr += textLine;
		
		// Measuring overwrote textMesh.text, so the caller's text is put back.
		textMesh.text = oriText;
		return returnStr;
	}

	/// <summary>
	/// Adds up glyph-table widths scaled by characterSize / 10, using the same font-name cache as
	/// the non-dynamic path of StringWrap. Arial returns 0, and glyphs missing from the table add
	/// nothing.
	/// </summary>
	public static float GetTextMeshStringWidth(TextMesh textMesh, string str)
	{
		if( textMesh == null )
			return 0;
		if( textMesh.font.name == "Arial" )
			return 0;
		
		Hashtable fontCache = GameData.Instance.GetFontCache(textMesh.font.name, 0);
		
		CharacterInfo[] fontCharInfo = textMesh.font.characterInfo;
		float totalWidth = 0f;
		for( int i = 0; i < str.Length; i++ )
		{
			float charWidth = 0;
			char ch = str[i];
			
			if( fontCache.ContainsKey(ch) )
			{
				charWidth = (float)fontCache[ch];
			}
			else
			{
				charWidth = 0f;
				for( int j = 0; j < fontCharInfo.Length; j++ )
				{
					CharacterInfo info = fontCharInfo[j];
					if( info.index == ch )
					{
						charWidth = info.width;
						break;
					}
				}
				if( charWidth > 0 )
					fontCache.Add(ch, charWidth);
			}		
			
			charWidth *= textMesh.characterSize / 10;
			totalWidth += charWidth;
		}
		return totalWidth;
	}
	
	/// <summary>
	/// Measures the same way as StringWrap, but on one line. At the first non-punctuation character
	/// that would overflow, the partial word is trimmed and "..." is appended. With width 10 and
	/// 1-wide glyphs, "hello wonderful" becomes "hello wond...".
	/// </summary>
	public static string TrimOverflowWithDots(TextMesh textMesh, string str, float width, bool isAllowDash = false, bool isDynamicFont = true)
	{
		if( textMesh == null || width <= 0 )
			return str;
		if( textMesh.font.name == "Arial" )
			isDynamicFont = true;
		
		// Newlines are dropped first so the result stays on a single line.
		str = str.Replace("\n", string.Empty);
		
		string oriText = textMesh.text;
		string returnStr = string.Empty;
		char[] charList = str.ToCharArray();
		Renderer rend = null;
		Hashtable fontCache = null;
		if( isDynamicFont )
		{
			rend = textMesh.renderer;
			fontCache = GameData.Instance.GetFontCache(textMesh.font.name, textMesh.fontSize, textMesh.characterSize, textMesh.fontStyle);
			
			if( !fontCache.Contains(' ') )
			{
				textMesh.gameObject.SetActive(true);
				rend.enabled = true;
				
				textMesh.text = "a";
				float charWidth = rend.bounds.size.x;
				if( charWidth == 0f ) return str;
				
				textMesh.text = "a a";
				float spaceWidth = rend.bounds.size.x - 2 * charWidth;		
				fontCache.Add(' ', spaceWidth);
				if( !fontCache.Contains('a') )
					fontCache.Add('a', charWidth);
			}
		}
		else
		{
			fontCache = GameData.Instance.GetFontCache(textMesh.font.name, 0);
		}
		
		string textLine = string.Empty;
		float textWidth = 0;
		float lineWidth = 0;
		char ch;
		CharacterInfo[] fontCharInfo = textMesh.font.characterInfo;	
		for( int i = 0; i < charList.Length; i++ )
		{
			float charWidth = 0;
			ch = charList[i];
			bool isNoNeedToBack = char.IsPunctuation(ch) || ch == '^';
			
			if( fontCache.ContainsKey(ch) )
			{
				charWidth = (float)fontCache[ch];
			}
			else if( isDynamicFont )
			{
				textMesh.text = string.Empty + ch;
				charWidth = rend.bounds.size.x;
				if( charWidth > 0 )
					fontCache.Add(ch, charWidth);
			}
			else
			{
				charWidth = 0f;
				for( int j = 0; j < fontCharInfo.Length; j++ )
				{
					CharacterInfo info = fontCharInfo[j];
					if( info.index == ch )
					{
						charWidth = info.width;
						break;
					}
				}
				if( charWidth > 0 )
					fontCache.Add(ch, charWidth);
			}
			
			if( !isDynamicFont ) {
				charWidth *= textMesh.characterSize / 10;
			}
			
			if( !isNoNeedToBack && (textWidth + lineWidth + charWidth) > width )
			{
				returnStr = returnStr + textLine.Trim() + "...";
				textLine = string.Empty;
				break;
			}
			else
			{
				textLine = textLine + ch;
				lineWidth += charWidth;
				
				if( ch == ' ' )
				{					
					returnStr += textLine;
					textWidth += lineWidth;
					lineWidth = 0;
					textLine = string.Empty;
				}
				if( ch == '\n' )
				{
					textWidth = 0;
					lineWidth = 0;
				}
			}
		}
		
		if( !string.IsNullOrEmpty(textLine) )
			returnStr += textLine;
		
		textMesh.text = oriText;
		return returnStr;
	}

	public static string EnumToTextIconFormat<t>(t typeId)
	{
		return "^FONTPIC_" + typeId.ToString() + "^";
	}
	
	/// <summary>
	/// Compares the name against UITextIcon.IconType values 0 through 30. An integer with no named
	/// member prints as its number, so it never matches.
	/// </summary>
	public static bool CheckHasTextIconFormat<t>(t typeId)
	{
		string curTypeId = "FONTPIC_" + typeId.ToString();
		for( int i = 0; i < 31; i++ )
		{
			if( curTypeId == ((UITextIcon.IconType)i).ToString() )
				return true;
		}
		return false;
	}
}
