/*
 * Virtualized list: it walks the _itemList data records and advances a cursor by each record's
 * stored size, scaled by the lossy scale, plus padding. Entities exist only for records inside the
 * view rect: _CreateItem builds them on entry and _RemoveItem drops them on exit. The content size
 * is the summed length, so records off screen still occupy space. GetFocusOffsetByIndex repeats
 * the same sum to find where a record begins.
 */
using UnityEngine;

public class UIListDynamic : UIBoxCommonDynamic
{
	public UIListDynamic()
		: base()
	{
	}

	/// <summary>
	/// force re-runs OnCreateEntity on records that already have an entity, so changed data can
	/// resize or refill them. The visibility test uses the size a record had before creation, while
	/// the cursor advance below uses whatever size creation left.
	/// </summary>
	public override void SetViewRect(Vector2 cur_pos, Rect view_rect, bool force = false)
	{
		float world_padding = padding * ( verticalAligned ? transform.lossyScale.y : transform.lossyScale.x );
		float sc_x = transform.lossyScale.x;
		float sc_y = transform.lossyScale.y;

		//determine which item should be hide or not
		Vector3 anchor_pos = GetItemWorldPos();
		float init_z = anchor_pos.z;
		Vector2 pos = cur_pos;
		
		pos.x += anchor_pos.x;
		pos.y += anchor_pos.y;
		if ( view_rect.size != Vector2.zero )
		{
			if ( verticalAligned )
			{
				pos.y = view_rect.yMax + cur_pos.y;
			}
			else
			{
				pos.x = view_rect.xMin + cur_pos.x;
			}
		}

		float length = 0.0f;
		DynamicItem item;
		bool within;
		for ( int i = 0; i < _itemList.Count; ++i )
		{
			item = _itemList[ i ];
			
			within = IsWithinView( pos, item.size.x * sc_x, item.size.y * sc_y, view_rect );

			if ( within )
			{
				if ( item.entity == null )
				{
					//this event will change item.size
					_CreateItem( item, i );
				}
				else if ( force )
				{
					//in derived class, void OnCreateEntity(UIEntity entity, int dat_idx) may change the item size
					OnCreateEntity( item.entity, i );
				}
			}
			else
			{
				if ( item.entity != null )
				{
					_RemoveItem( item );
				}
			}
			if ( within )
			{
				Vector3 new_pos = new Vector3( pos.x, pos.y, init_z );
				if ( verticalAligned )
				{
					new_pos.y -= item.size.y * 0.5f * sc_y;
				}
				else
				{
					new_pos.x += item.size.x * 0.5f * sc_x;
				}
				item.entity.transform.position = new_pos;
				// xy keeps the record's start position relative to cur_pos, without the scroll
				// shift.
				item.xy = pos - cur_pos;
			}
		
			// The cursor advances for every record, visible or not, so positions stay stable while
			// scrolling.
			if ( verticalAligned )
			{
				pos.y -= item.size.y * sc_y + world_padding;
				// length includes trailing padding after the last record.
				length += item.size.y * sc_y + world_padding;
			}
			else
			{
				pos.x += item.size.x * sc_x + world_padding;
				length += item.size.x * sc_x + world_padding;
			}
		}

		//update content size
		if ( scrollView != null )
		{
			if ( verticalAligned )
			{
				// The cross-axis size comes from the template item, not from the records.
				scrollView.ContentSize = new Vector2( _templateItemSize.x * sc_x, length );
			}
			else
			{
				scrollView.ContentSize = new Vector2( length, _templateItemSize.y * sc_y );
			}
		}

		dirty = false;
	}
	/// <summary>
	/// Sums the scaled size plus padding of every record before idx. idx is clamped to Count, so an
	/// index past the end gives the full length, and an empty list gives zero. For example, heights
	/// 20 and 30 at scale 1 with padding 5 and idx 2 give 25 + 35 = 60. Horizontal offsets are
	/// negative.
	/// </summary>
	public override Vector2 GetFocusOffsetByIndex( int idx )
	{
		float world_padding = padding * ( verticalAligned ? transform.lossyScale.y : transform.lossyScale.x );
		float sc_x = transform.lossyScale.x;
		float sc_y = transform.lossyScale.y;
		
		float offset = 0.0f;
		int safe_idx = System.Math.Min( idx, _itemList.Count );
		for ( int i = 0; i < safe_idx; ++i )
		{
			if ( verticalAligned )
			{
				offset += _itemList[ i ].size.y * sc_y + world_padding;
			}
			else 
			{
				offset -= _itemList[ i ].size.x * sc_x + world_padding;
			}
		}
		
		if ( verticalAligned )
		{
			return new Vector2( 0, offset );
		}
		else 
		{
			return new Vector2( offset, 0 );
		}
	}
}
