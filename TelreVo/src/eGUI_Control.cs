/// <summary>
/// How GuiManager treats the panels already on its stack when it opens or closes one.
/// </summary>
public enum eGUI_Control
{
	GUI_NORMAL = 0,
	GUI_KEEP_PREVIOUS_ACTIVE,
	GUI_PURGE_ALL,
	GUI_PURGE_PREVIOUS,
	GUI_3_LEVELS,
}
