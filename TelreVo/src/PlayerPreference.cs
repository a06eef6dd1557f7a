using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// FirstPartyプレイヤープリファレンス.
/// </summary>
public static class PlayerPreference
{
	/// <summary>
	/// Each preference is stored under its member name, so renaming a member orphans saved data;
	/// DeleteAll walks the numeric values, so new members must go before COUNT.
	/// </summary>
	public enum ePreferences
	{
		/// <summary>
		/// Language.
		/// </summary>
		language = 0,

		/// <summary>
		/// Language.
		/// </summary>
		previousLanguage,

		/// <summary>
		/// Musicミュート.
		/// </summary>
		musicMuted,

		/// <summary>
		/// Soundミュート.
		/// </summary>
		soundMuted ,

		/// <summary>
		/// Game Centerログイン.
		/// </summary>
		loginGameCenter ,

		/// <summary>
		/// Login情報.
		/// </summary>
		credentials ,

		/// <summary>
		/// 最新のオフライン時のプレイヤーステータス.
		/// </summary>
		offlinePlayerState ,

		/// <summary>
		/// 最新のオフライン時のプレイヤーステータス.
		/// </summary>
		offlinePlayerStateBackup ,

		/// <summary>
		/// ステージ表示前ブースト選択を保持.
		/// </summary>
		prestageBoostSelection ,
		
		/// <summary>
		/// マップビューのフォーカスを当てるステージ
		/// </summary>
		worldmapfocusstage ,
		
		lastzoomlevel ,
		
		/// <summary>
		/// オフライン時にネットワークに接続出来なくなるまで自動的にオフラインモードに入らない
		/// </summary>
		stayoffline ,
		
		newFlags,	//< 最終ログイン時点で新規獲得しているフラグ

		hideRankingDay,	//< ランキング表示を折り畳む処理をチュートにて1度だけ行うフラグ
		
		ignoreCampaign,	//< 多重キャンペーン案内抑制フラグ
		
		worldResultRankPopupDate,	//< ステージ終了時に表示するランキング更新ポップアップの最終表示日付
		
		/// <summary>
		/// ゲームのセーブデータ.
		/// </summary>
		gameData,

		/// <summary>
		/// アビス Area01 にて発生した報酬情報.
		/// </summary>
		ABS_AREA01_00 ,

		/// <summary>
		/// アビス Area02 にて発生した報酬情報.
		/// </summary>
		ABS_AREA02_00 ,

		/// <summary>
		/// アビス Area03 にて発生した報酬情報.
		/// </summary>
		ABS_AREA03_00 ,

		/// <summary>
		/// アビス Area04 にて発生した報酬情報.
		/// </summary>
		ABS_AREA04_00 ,

		/// <summary>
		/// アビス Area05 にて発生した報酬情報.
		/// </summary>
		ABS_AREA05_00 ,

		/// <summary>
		/// アビス Area06 にて発生した報酬情報.
		/// </summary>
		ABS_AREA06_00 ,

		/// <summary>
		/// アビス Area07 にて発生した報酬情報.
		/// </summary>
		ABS_AREA07_00 ,

		/// <summary>
		/// アビス Area08 にて発生した報酬情報.
		/// </summary>
		ABS_AREA08_00 ,

		/// <summary>
		/// アビス Area09 にて発生した報酬情報.
		/// </summary>
		ABS_AREA09_00 ,

		/// <summary>
		/// アビス Area10 にて発生した報酬情報.
		/// </summary>
		ABS_AREA10_00 ,
		
		viewedTermsOfService,	//< 利用規約を表示したか
		
		playedTutorial,	//< チュートリアルをプレイしたか
		
		maintenanceNoticeTicks,	//< GameStateCheck.mainteErrorTicksで得られる定期メンテ確認日時.文字列でprefを保存するのでここでは複数項目でマージする.
		
		/// <summary>
		/// Upper bound for DeleteAll's loop; it must stay the last member or later entries are
		/// never cleared.
		/// </summary>
		COUNT ,
	};

	// Determines whether this instance has key the specified pref.
	public static bool HasKey( PlayerPreference.ePreferences pref )
	{
		// The key is the enum member name, not its number.
		return PlayerPrefs.HasKey( pref.ToString() );
	}

	// Set the specified pref and value.
	public static void Set( PlayerPreference.ePreferences pref, string value )
	{
		var key = pref.ToString();
		// Deleting first means a value is replaced even if it was stored earlier as a non-string
		// type.
		if( PlayerPrefs.HasKey(key) ) {
			PlayerPrefs.DeleteKey( key );
		}
		PlayerPrefs.SetString( key , value );
		// Saves immediately on every write, so many Set calls in one frame each pay for a save.
		PlayerPrefs.Save();
	}

	// Get the specified pref.
	public static string Get( PlayerPreference.ePreferences pref )
	{
		var key = pref.ToString();
		if( PlayerPrefs.HasKey(key) ) {
			return PlayerPrefs.GetString( key );
		}
		// Null means the key is absent; an empty string means a stored empty value.
		return null;
	}
	
	// Get the specified pref and deserialize it into a Dictionary. Returns null if key not found.
	public static Dictionary<string, string> GetHash(PlayerPreference.ePreferences pref)
	{
		var json = Get( pref );
		if( !string.IsNullOrEmpty(json) )
		{
			// Malformed JSON is swallowed and gives the same null as a missing key.
			try{
				return JSONWrapper.Deserialize<Dictionary<string, string>>( json );
			}catch( Exception ){}
		}
		return null;
	}
	
	// Delete the entry with the given key.
	public static void Delete( PlayerPreference.ePreferences pref )
	{
		PlayerPrefs.DeleteKey( pref.ToString() );
	}

	// Get value for pref. Set and return the new value, if key not found.
	public static string GetSet( PlayerPreference.ePreferences pref, string value )
	{
		var key = pref.ToString();
		if( PlayerPrefs.HasKey(key) )
		{
			return PlayerPrefs.GetString( key );
		}
		// Only fills the default when absent; an existing value, even empty, is returned
		// unchanged.
		PlayerPrefs.SetString( key , value );
		PlayerPrefs.Save();
		return value;
	}

	// Deletes all preferences.
	public static void DeleteAll()
	{
		// Removes only keys named by this enum; other PlayerPrefs keys are left alone.
		for( int i = 0 ; i < (int)PlayerPreference.ePreferences.COUNT ; i++ )
		{
			PlayerPreference.ePreferences pref = (PlayerPreference.ePreferences)i;
			PlayerPreference.Delete( pref );
		}

		PlayerPrefs.Save();
	}
}
