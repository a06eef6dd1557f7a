/*
 * Holds an editable list pairing eGUI_Id values with strings, stored as a Unity ScriptableObject
 * asset.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class GuiEnumMapping
{
    public eGUI_Id id;
    public string name;
}

public class GuiNameTable : ScriptableObject 
{
    public List<GuiEnumMapping> nameTable;

    public GuiNameTable()
    {
        nameTable = new List<GuiEnumMapping>(); 
    }
}
