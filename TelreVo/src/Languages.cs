using UnityEngine;
using TelreVo.Game.Shared;

/// <summary>
/// The device language as a game language, and each language's name in its own script.
/// </summary>
public static class Languages
{
	// Languages the game has no table for fall back to English.
	public static eLanguages GetDeviceLanguageCode()
	{
		switch (Application.systemLanguage)
		{
			case SystemLanguage.Japanese:
				return eLanguages.ja;
			case SystemLanguage.Korean:
				return eLanguages.ko;
			case SystemLanguage.Chinese:
				return eLanguages.zh_cn;
			default:
				return eLanguages.en;
		}
	}

	public static string GetLanguage(eLanguages lang)
	{
		switch (lang)
		{
			case eLanguages.en:
				return "English";
			case eLanguages.ja:
				return "日本語";
			case eLanguages.ko:
				return "한국어";
			case eLanguages.zh_cn:
				return "简体中文";
			case eLanguages.zh_tw:
				return "繁體中文";
			case eLanguages.id:
				return "Bahasa Indonesia";
			case eLanguages.th:
				return "ไทย";
			case eLanguages.ru:
				return "Русский";
			case eLanguages.ar:
				return "العربية";
			case eLanguages.hi:
				return "हिन्दी";
			default:
				return string.Empty;
		}
	}
}
