/*
 * Loads shop items from two CSV texts, a regular shop table and a medal shop table, into one list
 * and answers lookups by shop id, pay type or item id. Parse runs ParseData on the regular text
 * first and the medal text second against the same instance, and returns null if either pass
 * fails. Store product ids are mapped to and from shop ids by adding or stripping ProductIdPrefix
 * plus a dot. Items paid in Candy are grouped on demand into event shops by the part of their id
 * before the last underscore.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;

using TelreVo.Game;
using TelreVo;
using LumenWorks.Framework.IO.Csv;

namespace TelreVo.Game.Shared
{
	[ProtoContract]
	public class ShopData
	{
		/// <summary>
		/// One shop row; medal-shop rows fill payMedalAmounts instead of payAmount and the
		/// pre-stage, secret-shop, drop-rate and continue fields.
		/// </summary>
		[ProtoContract]
		public class ShopItem
		{
			[ProtoMember(1)] public eShopId    id;
			[ProtoMember(2)] public eLocalizationId name;
			[ProtoMember(3)] public eItemTypeId typeId;
			[ProtoMember(4)] public Int32  itemAmount;
			[ProtoMember(5)] public Int32  baseAmount;
			[ProtoMember(6)] public bool   useOnBuy;
			[ProtoMember(7)] public eItemTypeId payType;
			[ProtoMember(8)] public float  payAmount;
			[ProtoMember(9)] public bool   availablePreStage;
			[ProtoMember(10)] public bool   availableMultiplayerPreStage;
			[ProtoMember(11)] public bool   availableMedalShop;
			[ProtoMember(12)] public bool   availableSecretShop;
			[ProtoMember(13)] public bool   continueStageFlag;
			[ProtoMember(14)] public bool   continueMultiplayerStageFlag;
			[ProtoMember(15)] public float  dropRate;
			[ProtoMember(16)] public List<float>  payMedalAmounts;
			[ProtoMember(17)] public string itemId;
		}

		/// <summary>
		/// One item of a Candy event group, with GroupShopId and Number split from the item's shop
		/// id by GetCandyEventShop.
		/// </summary>
		public class EventShop
		{
			public string GroupShopId;
			public string Number;
			public ShopItem Item;
		}

		[ProtoMember(1)] public List<ShopItem> data;
		/// <summary>
		/// Built on the first GetCandyEventShop call and reused afterwards, so items added to data
		/// later do not appear in it.
		/// </summary>
		private Dictionary<string, List<EventShop>> CandyEventShop;

		public ShopData()
		{
			data = new List<ShopItem>();
		}

		public ShopItem FindById(eShopId id)
		{
			// Returns the first match in load order, so a regular-shop row wins over a medal-shop
			// row with the same id; null if none.
			return data.Find((e) => { return e.id == id; } );
		}
		
		public ShopItem FindByIdAndPayType(eShopId itemId, eItemTypeId pay_type)
		{
			return data.Find((e) => { return e.id == itemId && e.payType == pay_type; } );
		}

		public ShopItem FindByItemId(string item_id)
		{
			return data.Find((e) => { return e.itemId == item_id; } );
		}

		public static string ProductIdPrefix = "sg.telrevo.chubi";

		public static ShopData Parse(string csvContent, string csvMedalContent)
		{
			ShopData _items = new ShopData();
			// Both passes append to the same data list; a failing medal pass returns null even
			// though the regular items were already loaded.
			if(_items.ParseData(csvContent, false) == false)
				return null;

			if(_items.ParseData(csvMedalContent, true) == false)
				return null;
			
			return _items;
		}

		private bool ParseData(string csvContent, bool is_medal_shop)
		{
			// The true argument makes the first line headers, which the loop below maps to column
			// indexes by exact, case-sensitive name.
			CsvReader _reader = new CsvReader(new StringReader(csvContent), true);
			int fieldCount = _reader.FieldCount;

			string[] headers = _reader.GetFieldHeaders();
			// Each index stays -1 until its header is seen, so -1 later means the column is
			// absent.
			int idxShopId = -1, idxShopName = -1, idxShopItemTypeId = -1, idxShopItemId = -1, idxShopItemAmt = -1, idxShopItemBaseAmt = -1, idxUseOnBuyFlag = -1;
			int idxPayTypeId = -1, idxPayAmt = -1, idxAvailablePreStageFlag = -1, idxAvailableMultiplayerPreStageFlag = -1, idxAvailableMedalShop = -1, idxAvailableSpecialItemFlag = -1, idxDropRate = -1;
			int idxContinueStageFlag = -1, idxMultiplayerContinueStageFlag = -1;

			for(int i = 0; i < fieldCount; i ++)
			{
			    switch(headers[i])
				{
				case "Game Shop ID":
					idxShopId = i;
					break;

				case "Game Shop Name":
					idxShopName = i;
					break;
				case "Shop Item Type ID":
					idxShopItemTypeId = i;
					break;
				case "Shop Item ID":
					idxShopItemId = i;
					break;
				case "Shop Item Amt":
					idxShopItemAmt = i;
					break;
				case "Shop Item Base Amt":
					idxShopItemBaseAmt = i;
					break;
				case "Use On Buy Flag":
					idxUseOnBuyFlag = i;
					break;
				case "Pay Type ID":
					idxPayTypeId = i;
					break;
				case "Pay Amt":
					idxPayAmt = i;
					break;
				case "Pre Stage Shop Flag":
						idxAvailablePreStageFlag = i;
					break;
				case "Multiplayer Pre Stage Shop Flag":
						idxAvailableMultiplayerPreStageFlag = i;
					break;
				case "Medal Shop Flag":
						idxAvailableMedalShop = i;
					break;
				case "Special Item Flag":
						idxAvailableSpecialItemFlag = i;
					break;
				case "Appear Percent":
						idxDropRate = i;
					break;
				case "Continue Item Flag":
						idxContinueStageFlag = i;
					break;
				case "Multiplayer Continue Item Flag":
						idxMultiplayerContinueStageFlag = i;
					break;
				}
			}

			// These columns are required in both tables; a missing one returns false before any
			// row is read.
			if(idxShopId < 0)
			{
				LogError("ShopData: Cannot found csv idx idxShopId");
				return false;
			}
			if(idxShopName < 0)
			{
				LogError("ShopData: Cannot found csv idx idxShopName");
				return false;
			}

			if(idxShopItemTypeId < 0)
			{
				LogError("ShopData: Cannot found csv idx idxShopItemTypeId");
				return false;
			}

			if(idxShopItemId < 0)
			{
				LogError("ShopData: Cannot found csv idx idxShopItemId");
				return false;
			}

			if(idxShopItemAmt < 0)
			{
				LogError("ShopData: Cannot found csv idx idxShopItemAmt");
				return false;
			}

			if(idxUseOnBuyFlag < 0)
			{
				LogError("ShopData: Cannot found csv idx idxUseOnBuyFlag");
				return false;
			}

			if(idxPayTypeId < 0)
			{
				LogError("ShopData: Cannot found csv idx idxPayTypeId");
				return false;
			}

			if(idxAvailableMedalShop < 0)
			{
				LogError("ShopData: Cannot found csv idx idxAvailableMedalShop");
				return false;
			}

			// Medal shop csv 에는 이하 툭정 항목들이 없으므로, skip!
			if(is_medal_shop == false)
			{
				if(idxPayAmt < 0)
				{
					LogError("ShopData: Cannot found csv idx idxPayAmt");
					return false;
				}
				if(idxAvailablePreStageFlag < 0)
				{
					LogError("ShopData: Cannot find csv idx idxAvailablePreStageFlag");
					return false;
				}			
				if(idxAvailableMultiplayerPreStageFlag < 0)
				{
					LogError("ShopData: Cannot find csv idx idxAvailableMultiplayerPreStageFlag");
					return false;
				}		
				if(idxAvailableSpecialItemFlag < 0)
				{
					LogError("ShopData: Cannot find csv idx idxAvailableSecretShop");
					return false;
				}
				if(idxDropRate < 0)
				{
					LogError("ShopData: Cannot find csv idx idxDropRate");
					return false;
				}
				
				if(idxContinueStageFlag < 0)
				{
					LogError("ShopData: Cannot find csv idx idxContinueStageFlag");
					return false;
				}		
				if(idxMultiplayerContinueStageFlag < 0)
				{
					LogError("ShopData: Cannot find csv idx idxMultiplayerContinueStageFlag");
					return false;
				}		
			}
			
			// A row whose shop id is not a known eShopId is skipped, while a row with an unknown
			// name or type id is logged and still added.
			while(_reader.ReadNextRecord() == true)
			{
				ShopItem item = new ShopItem();

				// ID
				if(DrUtils.GetEnum(out item.id, _reader[idxShopId]) == false)
				{
					LogError("Unsupported Shop_Id! " + _reader[idxShopId]);
					continue;
				}
				
				// 항목명
				if(DrUtils.GetEnum(out item.name, _reader[idxShopName]) == false)
				{
					LogError("Unsupported ShopName! " + _reader[idxShopName]);
				}

				if(DrUtils.GetEnum(out item.typeId, _reader[idxShopItemTypeId]) == false)
				{
					string currentValue = _reader[idxShopItemTypeId];
					// A value containing "_NULL" is accepted as eItemTypeId.NULL instead of being
					// logged as unsupported.
					if(currentValue.Contains("_NULL"))
					{
						item.typeId = eItemTypeId.NULL;
					}
					else
					{
						LogError("Unsupported ShopItemTypeId! " + _reader[idxShopItemTypeId]);
					}
				}
				
				// int.Parse throws on a blank or non-numeric cell, which ends the parse with an
				// exception rather than a false result.
				item.itemAmount = int.Parse(_reader[idxShopItemAmt]);
				
				item.itemId = _reader[idxShopItemId];

				// Base Amt is optional in both tables; without it, a row with amount 5 also gets
				// base amount 5.
				if(idxShopItemBaseAmt >= 0)
				{
					item.baseAmount = int.Parse(_reader[idxShopItemBaseAmt]);
				}
				else
				{
					item.baseAmount = item.itemAmount;
				}
				
				// Any nonzero value turns useOnBuy on, while the flags below are on only for
				// exactly 1, so a 2 counts as on here but off there.
				if(int.Parse(_reader[idxUseOnBuyFlag]) == 0)
					item.useOnBuy = false;
				else
					item.useOnBuy = true;
				
				if(DrUtils.GetEnum(out item.payType, _reader[idxPayTypeId]) == false)
				{
					string currentValue = _reader[idxPayTypeId];
					if(currentValue.Contains("_NULL"))
					{
						item.payType = eItemTypeId.NULL;
					}
					else
					{
						LogError("Unsupported Pay Type Id! " + _reader[idxPayTypeId]);
					}
				}
				
				if(int.Parse(_reader[idxAvailableMedalShop]) == 1)
					item.availableMedalShop = true;
				else
					item.availableMedalShop = false;

				if(is_medal_shop == false)
				{
					item.payAmount = float.Parse(_reader[idxPayAmt]); 
					
					if(int.Parse(_reader[idxAvailablePreStageFlag]) == 1)
						item.availablePreStage = true;
					else
						item.availablePreStage = false;		

					if(int.Parse(_reader[idxAvailableMultiplayerPreStageFlag]) == 1)
						item.availableMultiplayerPreStage = true;
					else
						item.availableMultiplayerPreStage = false;		

					if(int.Parse(_reader[idxAvailableSpecialItemFlag]) == 1)
						item.availableSecretShop = true;
					else
						item.availableSecretShop = false;
					
					item.dropRate  			 = float.Parse(_reader[idxDropRate]);
					
					if(int.Parse(_reader[idxContinueStageFlag]) == 1)
						item.continueStageFlag = true;
					else
						item.continueStageFlag = false;
					
					if(int.Parse(_reader[idxMultiplayerContinueStageFlag]) == 1)
						item.continueMultiplayerStageFlag = true;
					else
						item.continueMultiplayerStageFlag = false;
				}
				else
				{
					item.payMedalAmounts = new List<float>();

					// Medal rows read ten price columns, "VR1 Pay Amt" through "VR10 Pay Amt" in
					// order, so payMedalAmounts[0] is VR1; a missing column returns false
					// mid-loop, after earlier rows were already added.
					for(int i = 1; i <= 10; i ++)
					{
						string idxString    = "VR" + i.ToString() + " Pay Amt";
						int idxPayMedalAmount = _reader.GetFieldIndex(idxString);
						
						if(idxPayMedalAmount < 0)
						{
							LogError("ShopData: Cannot found csv idx" + idxString);
							return false;
						}
						
						item.payMedalAmounts.Add(float.Parse(_reader[idxPayMedalAmount]));
					}
				}
				
				data.Add(item);
			}
			
			return true;
		}

		private static void LogError(string msg)
		{
		}

		public static eShopId IAPToShopId(string fullProductId)
		{
			// Skips the prefix and the dot after it, upper-cases the rest and parses it as an
			// eShopId, reversing ShopIdToIAP; any parse failure gives eShopId.NULL, and the input
			// must be at least one character longer than the prefix or Substring throws.
			string shopId = fullProductId.Substring(ProductIdPrefix.Length+1);
			try
			{
				return (eShopId)Enum.Parse(typeof(eShopId), shopId.ToUpperInvariant());
			}
			catch(Exception)
			{
				return eShopId.NULL;
			}
		}

		public static string ShopIdToIAP(eShopId shopId)
		{
			// Produces the prefix, a dot and the lower-case enum name, the form IAPToShopId
			// reverses.
			return ProductIdPrefix+"."+shopId.ToString().ToLowerInvariant();
		}

		public Dictionary<string, List<EventShop>> GetCandyEventShop()
		{
			if(CandyEventShop == null)
			{
				CandyEventShop = new Dictionary<string, List<EventShop>>();
				List<ShopItem> list = this.data;
				for(int i = 0; i < list.Count; i++)
				{
					if(list[i].payType == eItemTypeId.Candy)
					{
						string id = list[i].id.ToString();

						// Splits at the last underscore: an id named CANDY_BOX_2 gives group
						// CANDY_BOX and number 2, and an id without an underscore makes
						// Substring(0, -1) throw.
						int indexUnderbar = id.LastIndexOf('_');
						string groupShopId = id.Substring(0, indexUnderbar);
						string number = id.Substring(indexUnderbar+1);
						List<EventShop> CandyEvent;
						// Lists follow the order of data, so each group keeps CSV row order.
						if(CandyEventShop.TryGetValue(groupShopId, out CandyEvent))
						{
							CandyEvent.Add(new EventShop{GroupShopId=groupShopId, Number=number, Item= list[i]});
							CandyEventShop[groupShopId] = CandyEvent;
						}
						else
						{
							CandyEvent = new List<EventShop>();
							CandyEvent.Add(new EventShop{GroupShopId=groupShopId, Number=number, Item= list[i]});
							CandyEventShop.Add(groupShopId, CandyEvent);
						}
					}
				}
			}
			
			return CandyEventShop;
		}
	}
}
