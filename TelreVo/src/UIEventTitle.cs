/*
 * Shows the Japanese title sprite when the game language is Japanese and the English one
 * otherwise, including when GameData is absent; nothing happens if either sprite is unassigned.
 */
using UnityEngine;
using TelreVo.Game.Shared;

public class UIEventTitle : MonoBehaviour 
{
	public ex3DSprite title_en;
	public ex3DSprite title_ja;

	public void Awake()
	{
		if( title_en == null || title_ja == null ) 
		{
			return;
		}

		eLanguages language = null != GameData.Instance ? GameData.Instance.currentLanguage : eLanguages.en;

		title_en.gameObject.SetActive(false);
		title_ja.gameObject.SetActive(false);

		if( language == eLanguages.ja )
		{
			title_ja.gameObject.SetActive(true);
		}
		else
		{
			title_en.gameObject.SetActive(true);
		}
	}
}
