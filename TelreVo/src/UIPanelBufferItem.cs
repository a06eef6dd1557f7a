/*
 * Serializable entry holding a panel, its ids, control mode and transition.
 */
using System;
using TelreVo;

[Serializable]
public class UIPanelBufferItem
{
	public UIPanel panel;

	public eGUI_Id panelId;

	public eGUI_Id replacePanelId;

	public eGUI_Control control;

	public UITransition bgTransition;
}
