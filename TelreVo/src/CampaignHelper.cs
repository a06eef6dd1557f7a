/*
 * Reads CampaignDto records: it decides from the Enabled flag and the ISO 8601 start and end
 * strings whether a campaign is running, maps item types to sale campaign ids, builds a string key
 * for a campaign, and pulls typed values out of the CampaignParam dictionary. The readers that
 * check for null treat a null campaign as absent and return a neutral value: false, the caller's
 * default, an empty string, eAreaId.NULL or null. The param readers all look keys up in the same
 * dictionary and fall back when a key is missing.
 */
using System;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Extensions;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using JsonFx.Json;

// Campaign情報関連の共通処理を行うためのクラス
public static class CampaignHelper
{
	/// <summary>
	/// Both bounds are inclusive: with StartDate 10:00 and EndDate 12:00, a dateNow of exactly
	/// 10:00 or 12:00 counts as active. A disabled campaign fails both checks.
	/// </summary>
	public static bool IsCampaignActive( CampaignDto campaign, DateTime dateNow )
	{
		if ( campaign == null )
		{
			return false;
		}
		return IsCampaignStarted(campaign, dateNow) && IsCampaignNotEnded(campaign, dateNow);
	}

	public static bool IsCampaignStarted( CampaignDto campaign, DateTime dateNow )
	{
		if ( campaign == null )
		{
			return false;
		}

		try
		{
			// Enabled is tested first, so the date string is parsed only for enabled campaigns.
			return campaign.Enabled && campaign.StartDate.FromIso8601String() <= dateNow;
		}
		catch ( Exception )
		{
			// 解釈できなかったら「開始前」として扱おう.
		}
		return false;
	}

	public static bool IsCampaignNotEnded( CampaignDto campaign, DateTime dateNow )
	{
		if ( campaign == null )
		{
			return false;
		}

		try
		{
			return campaign.Enabled && dateNow <= campaign.EndDate.FromIso8601String();
		}
		catch ( Exception )
		{
			// 解釈できなかったら「終了後」として扱おう.
		}

		return false;
	}

	// アイテムタイプをキャンペーンのIDに変換
	public static eCampaignId ItemTypeToCampaignId( eItemTypeId itemtype )
	{
		switch ( itemtype )
		{
			case eItemTypeId.Elixir:
				return eCampaignId.ELIXIR_SALE;
			case eItemTypeId.Diamond:
				return eCampaignId.DIAMOND_SALE;
			case eItemTypeId.Coin:
				return eCampaignId.COIN_SALE;
			default:
				return eCampaignId.NONE;
		}
	}

	//  CampaignDtoのデータをHash化する
	public static string CampaignHash( CampaignDto campaign )
	{
		// The id prefix plus a hash of the whole serialized DTO gives two campaigns with the same
		// id different keys when any serialized field differs. There is no null guard here, so a
		// null campaign throws.
		return campaign.CampaignId.ToString() + MD5Hash.Hash( JsonWriter.Serialize( campaign ) );
	}

	//  Paramから指定の値を探し出す 数値でのみ呼び出しを許可。
	public static int GetCampaignParam( CampaignDto campaign, string searchParam, int originalAmount )
	{
		if ( campaign == null )
		{
			return originalAmount;
		}
		Dictionary<string, object> d = campaign.CampaignParam as Dictionary<string, object>;

		object output;
		// note that output will contain the object if it was successfully retrieved
		bool contains = d.TryGetValue( searchParam, out output );
		// The stored value must be a boxed int, because the cast unboxes rather than converts. The
		// float overload below parses the text instead.
		if ( contains )
		{
			return ( int )output;
		}
		
		return originalAmount;
	}
	public static float GetCampaignParam( CampaignDto campaign, string searchParam, float originalAmount )
	{
		if ( campaign == null )
		{
			return originalAmount;
		}
		Dictionary<string, object> d = campaign.CampaignParam as Dictionary<string, object>;

		object output;
		// note that output will contain the object if it was successfully retrieved
		bool contains = d.TryGetValue( searchParam, out output );
		if ( contains )
		{
			return (float.Parse( output.ToString() ));
		}
		
		return originalAmount;
	}

	//  Paramから指定の値を探し出す 文字でも呼び出される。
	public static string GetCampaignParamString( CampaignDto campaign, string searchParam )
	{
		if ( campaign == null )
		{
			return string.Empty;
		}
		Dictionary<string, object> d = campaign.CampaignParam as Dictionary<string, object>;

		object output;
		// note that output will contain the object if it was successfully retrieved
		bool contains = d.TryGetValue( searchParam, out output );
		if ( contains )
		{
			return output.ToString();
		}
		
		return string.Empty;
	}


	//  CampaignDtoのデータにあるエリア指定情報からエリアIDを抜き出す
	public static eAreaId GetCampaignAreaId( CampaignDto campaign )
	{
		if ( campaign == null )
		{
			return eAreaId.NULL;
		}
		Dictionary<string, object> d = campaign.CampaignParam as Dictionary<string, object>;

		object output;
		// note that output will contain the object if it was successfully retrieved
		bool contains = d.TryGetValue( "eAreaId", out output );
		if ( contains )
		{
			eAreaId areaId = eAreaId.NULL;
			try
			{
				// Enum.Parse accepts a member name or its numeric text. Anything else throws and
				// leaves NULL, the same result as a missing key.
				areaId = ( eAreaId )System.Enum.Parse( typeof( eAreaId ), output.ToString() );
			}
			catch ( Exception )
			{
			}
			return areaId;
		}
		
		return eAreaId.NULL;
	}

	//  キャンペーンのデータからキャラクタータイプごとの倍率を出す。
	public static int[] GetCampaignMultiplierCharacter( CampaignDto campaign )
	{
		if ( campaign == null )
		{
			return null;
		}
		Dictionary<string, object> d = campaign.CampaignParam as Dictionary<string, object>;

		object output;
		// note that output will contain the object if it was successfully retrieved
		bool contains = d.TryGetValue( "MultiplierCharacter", out output );
		if ( contains )
		{
			// One slot per character type value 0 to 5. A type whose value is 6 or more throws on
			// assignment and is skipped by the catch.
			int[] multiplierList = new int[6];

			//  まずは全部デフォルト値 0
			for ( int i = 0; i < 6; i++ )
			{
				multiplierList[i] = 0;
			}
			
			
			// The param is a ';'-separated list of Type:multiplier pairs, so "X:2;Y:3" with X
			// valued 1 and Y valued 4 yields {0,2,0,0,3,0}. Entries lacking ':' or with a
			// non-numeric multiplier are skipped, and a repeated type keeps its last value.
			string[] data = output.ToString().Split ( new[] { ';' } );
			for ( int i = 0; i < data.Length; i++ )
			{
				string[] entry = data[i].Split ( new[] { ':' } );

				try
				{
					eCharacterTypeId charaId = ( eCharacterTypeId )System.Enum.Parse( typeof( eCharacterTypeId ), entry[0] );
					multiplierList[( int )charaId] = int.Parse ( entry[1] );
				}
				catch ( Exception )
				{
				}
			}
			
			return multiplierList;
		}

		// A missing key gives null rather than an all-zero array.
		return null;
	}
}
