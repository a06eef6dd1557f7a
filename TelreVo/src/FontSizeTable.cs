/*
 * Asset table mapping font names to size settings and languages to font names, searched linearly
 * by name or language.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;

[System.Serializable]
public class FontSizeElement
{
    public string name;
    public int size;
    public float scale;
    public float thickness;
    public int textureSize;
    public float lineSpacing;
}
[System.Serializable]
public class FontEnumMapping
{
    public eLanguages language;
    public string font;
}
public class FontSizeTable : ScriptableObject
{
    public List<FontSizeElement> sizeTable;
    public List<FontEnumMapping> fontTable;

    public FontSizeTable()
    {
        sizeTable = new List<FontSizeElement>();
    }

    /// <summary>
    /// Adds an entry with scale 1, thickness 3 and line spacing 1 when the name is new. For an
    /// existing entry, only size and textureSize are overwritten.
    /// </summary>
    public void SetFontSize(string font_name, int size, int tex_size)
    {
        var elem = sizeTable.Find(e => e.name == font_name);
        if (elem == null)
        {
            elem = new FontSizeElement();
            elem.name = font_name;
            elem.scale = 1.0f;
            elem.thickness = 3.0f;
            elem.lineSpacing = 1.0f;
            sizeTable.Add(elem);
        }

        elem.size = size;
        elem.textureSize = tex_size;
    }

    /// <summary>
    /// Returns the first entry with that name, or null when none exists.
    /// </summary>
    public FontSizeElement GetFontSize(string font_name)
    {
        return sizeTable.Find(e => e.name == font_name);
    }

    /// <summary>
    /// Falls back to "Arial" when no mapping exists for the language.
    /// </summary>
    public string GetFont(eLanguages language)
    {
        var elem = fontTable.Find(e => e.language == language);
        if (elem != null)
        {
            return elem.font;
        }

        return "Arial";
    }
}
