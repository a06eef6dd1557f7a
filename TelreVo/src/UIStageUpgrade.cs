/*
 * Fills the star-upgrade panel: title and description ids depend on whether starCount is below 3,
 * and the star icons are shown and laid out around a center. OnValidate reruns this in the editor
 * whenever starCount changes.
 */
using UnityEngine;

public class UIStageUpgrade : UIPanel
{
	public UITextMeshShadow titleText;
	public UITextMeshShadow descriptionText;
	public Transform[] icons;
    public int starCount;
	
	void OnValidate()
	{
		Initialize(starCount);
	}
	
	public void Initialize(int starCount)
	{
		this.starCount = starCount;
		
		titleText.locId = ((starCount < 3) ? TelreVo.Game.Shared.eLocalizationId.TextId_8084 : TelreVo.Game.Shared.eLocalizationId.TextId_8144).ToString();
		titleText.SetText(titleText.locId);
		
		descriptionText.locId = ((starCount < 3) ? TelreVo.Game.Shared.eLocalizationId.TextId_8083 : TelreVo.Game.Shared.eLocalizationId.TextId_8143).ToString();
		descriptionText.SetText(descriptionText.locId);
		
		for (int i = 0; i < icons.Length; i++)
		{
			float startBgOffset = (starCount == 3)? -1 : 0; //offset with the Bg star for three star. 
			// Icons 0 through starCount + 2 are visible, and the last visible one shows its star
			// background.
			icons[i].gameObject.SetActive(i <= starCount + 2);
			Transform bg = icons[i].FindChild("iconStarBg");
			if(bg != null)
			{
				bg.gameObject.SetActive(i == starCount+2);
			}
			// Spacing is 60; for starCount 1 the center is 1.5, so icons 0 to 3 sit at -90, -30,
			// 30 and 90.
			icons[i].localPosition = Vector3.right * (i - (2 + starCount + startBgOffset) / 2f) * 60;
		}
	}
	
	public override void OnShow()
	{
		AudioUtils.FireCustomEvent("StarterHeroSelect");
		base.OnShow();
	}
}
