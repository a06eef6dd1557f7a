/*
 * Static helpers that swap fonts and layers across object hierarchies, test viewport visibility
 * and pick slots on the hex board. Slots come either from stage data or as up to a count of
 * occupied, unlocked neighbours of a group's blocks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;

public class GameUtils
{
	public static void ChangeFont(GameObject game_obj, bool isDynamic, bool isSDF = true, bool has_shadow = true, bool drop_shadow = true)
	{
		// Only non-dynamic SDF fonts go past this check. Any other combination leaves the
		// hierarchy untouched.
		if(isDynamic || !isSDF) return;
				
		Font new_font = ResourcesManager.Instance.GetCurrentFont(isDynamic, isSDF);
		if(null == new_font || null == game_obj) 
			return;

		string cur_lang = GameData.Instance.Localization.LanguageStr;	
		// Includes inactive children. Meshes that already use the new font or have no MeshRenderer
		// are skipped below.
		TextMesh[] textmesh_array = game_obj.GetComponentsInChildren<TextMesh>(true);
		foreach(TextMesh t_mesh in textmesh_array)
		{
			if(null != t_mesh)
			{
				MeshRenderer mesh_rend = t_mesh.gameObject.GetComponent<MeshRenderer>();
				if(mesh_rend != null && t_mesh.font != new_font)
				{
					if(!isDynamic)
					{
						t_mesh.fontSize = 0;
						t_mesh.fontStyle = FontStyle.Normal;
					}
					t_mesh.font = new_font;
					if(!isDynamic && isSDF)
					{
						// The material is looked up by language and shadow options and set as
						// sharedMaterial, so no per-renderer copy is made.
						Material new_mat = ResourcesManager.Instance.GetSDFFontMaterial(new_font.material, cur_lang, has_shadow, drop_shadow);
						mesh_rend.sharedMaterial = new_mat;	
					} 
					else
					{
						mesh_rend.sharedMaterial = new_font.material;	
					}
				}
			}
		}
		
	}
	
	public static void ChangeLayer(GameObject game_obj, int layer)
	{
		if(null == game_obj)
			return;
			
		game_obj.layer = layer;
		
		foreach(Transform child_obj in game_obj.transform)
		{
			ChangeLayer(child_obj.gameObject, layer);
		}		
	}
	
	public static void ChangeLayer(GameObject game_obj, string layer_name)
	{
		if(null == game_obj)
			return;			
		
		int layer = LayerMask.NameToLayer(layer_name);
		ChangeLayer(game_obj, layer);
	}
	
	public static bool IsInViewport(Camera camera, Vector3 position, float tolerance = 1)
	{
        // Viewport coordinates run 0–1 across the screen. Tolerance 1 accepts the open range (0,
        // 1), tolerance 1.2 widens it to (-0.2, 1.2), and values below 1 narrow it.
        Vector3 view_pos = camera.WorldToViewportPoint(position);
        return		view_pos.x > (1-tolerance) && view_pos.x < tolerance &&
             		view_pos.y > (1-tolerance) && view_pos.y < tolerance;
	}
	
	public static List<Slot> GetChargedTargetSlots(Group source, Board board)
	{
		// With SnipeOnFirstHit set, up to LastJetDamageCount slots are taken, raised to 1 if
		// lower, so 4 gives at most 4. Otherwise a single slot is taken.
		int count = source.SnipeOnFirstHit ? Mathf.Clamp(source.LastJetDamageCount, 1, source.LastJetDamageCount) : 1;
		return GetNeighbour(source, count, board);
	}
	
	public static List<Slot> GetActiveSlots(Board board, StageSetupResource stageData)
	{
		List<Slot> result = new List<Slot>();
		for(int q=0;q<HexUtils.Columns;q++)
		{
			int numRows = HexUtils.NumRows(q);
			for(int r=0;r<numRows;r++)
			{
				Slot slot = board.GetSlot(q, r);
				// Stage slots are keyed by column * MaxRows + row. A board slot with no stage
				// entry is still included; only an entry of BlockType.NULL excludes it.
				StageSlotResource slotData = stageData.Slots.Find(s_r => s_r.SlotIndex == (q * HexUtils.MaxRows + r));
				if(slotData != null && slotData.BlockType == BlockType.NULL)
					continue;
				
				result.Add(slot);
			}
		}
		return result;
	}
	
	public static List<Slot> GetNeighbour(Group source, int count, Board board)
	{
		int i = 0;
        List<Slot> result = new List<Slot>();
		// Walks the group's blocks in order and each block's six neighbours, stopping once count
		// slots are collected. Earlier blocks are favoured, and fewer than count may come back.
		for(int j=0;j<source.blocks.Count && i<count;j++)
		{
			Slot slot = source.blocks[j].slot;	
			for(int n=0;n<6 && i<count;n++)
			{
				HexCoord neighborPos = HexUtils.GetNeighbour(slot.hc, n);
				Slot neighborSlot = board.GetSlot(neighborPos);
				// Off-board, locked and empty slots are skipped. A neighbour shared by two blocks
				// is added only once.
				if(neighborSlot == null || neighborSlot.isLocked || neighborSlot.block == null)
					continue;
				
				if(result.Contains(neighborSlot))
					continue;

				result.Add(neighborSlot);
				i++;
			}
		}
		return result; 
	}
	
	public static bool IsJumpDestinationType(BlockType type)
	{
		// The five listed types can't be jump destinations; every other type can.
		switch(type)
		{
			case BlockType.BTY_BLACK_HOLE:
			case BlockType.BTY_MISSILE_BLOCK:
			case BlockType.BTY_SUPER_BLOCK:
			case BlockType.BTY_CORE_TAP_BLOCK:
			case BlockType.BTY_LOCK_TAP:
				return false;
			default:
				return true;
		}
	}
}
