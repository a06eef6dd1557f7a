/*
 * Shows a multiplayer-unlock popup. On start it clones a rocket template into each slot transform:
 * slot 0 gets the main hero's element and shows the main and sub heroes, and later slots get the
 * other elements. The three texts are set before the panel shows. The OK handler is attached while
 * the panel is pushed and removed when it is popped. Pressing OK marks the popup as viewed and
 * hides the panel content. A coroutine then fades the GUI background, pans the world camera to the
 * multiplayer rocket button, plays its explosion, pans to the first multiplayer stage button and
 * closes the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UIMultiplayerUnlock : UIPanel
{
	public UIButton btnOK;
	public GameObject PanelObject;
    public UITextMeshShadow textTitle;
    public UITextMeshShadow textDescription1;
    public UITextMeshShadow textDescription2;
	public UIMultiplayerRocket rocketItem;
    public Transform[] transformArray;
    /// <summary>
    /// One clone per entry of transformArray, filled in Start by slot index.
    /// </summary>
    UIMultiplayerRocket[] rocketArray;

	public UIMultiplayerUnlock()
	{}

    public override void Start()
    {
        base.Start();

        rocketArray = new UIMultiplayerRocket[transformArray.Length];
        PlayerSummaryDto playerSummary = Player.Instance.UserState.Summary;
        eElementTypeId mainHero = GameData.Instance.CharacterData.GetProperties(playerSummary.MainHero.Id).elementType;
        // Indexed by UI slot, not by element: each entry holds the element whose rocket goes in
        // that slot.
        eElementTypeId[] uiPosIndexByElementId = new eElementTypeId[transformArray.Length];
        uiPosIndexByElementId[0] = mainHero;
        int plusIdx = 1;
        // Adds element values 0 to 5 in order, skipping NULL and the main hero's element. For a
        // main hero of value 3, the later slots get 0, 1, 2, 4, 5 in order, minus whichever equals
        // NULL. transformArray must have at least one more entry than the values added. Any extra
        // slots keep the enum's zero value.
        for(int i = 0, size = 6; i < size; ++i){
            eElementTypeId elementTypeId = (eElementTypeId)i;
            if(eElementTypeId.NULL == elementTypeId || elementTypeId == mainHero){
                continue;
            }
            uiPosIndexByElementId[plusIdx] = elementTypeId;
            plusIdx++;
        }
        for(int i = 0, len = uiPosIndexByElementId.Length; i < len; ++i){
            eElementTypeId element = uiPosIndexByElementId[i];
            // The clone is made at the slot's local pose, then reparented to the slot and reset to
            // zero local position and unit scale so it sits exactly on the slot.
            rocketArray[i] = MonoBehaviour.Instantiate(rocketItem, transformArray[i].localPosition, transformArray[i].localRotation) as UIMultiplayerRocket;
            if (rocketArray[i] != null){
                rocketArray[i].transform.parent = transformArray[i];
                rocketArray[i].transform.localPosition = Vector3.zero;
                rocketArray[i].transform.localScale = Vector3.one;
                if( i > 0 ) {
                    // Non-main slots pass the y component of the slot's rotation quaternion, not
                    // an Euler angle.
                    rocketArray[i].Initialize(element, transformArray[i].localRotation.y, false);
                }
                else {
                    //check main
                    rocketArray[i].SetRocketBeltColor(mainHero);
                    rocketArray[i].SetCharacter(playerSummary.MainHero.Id, playerSummary.MainHero.Level, playerSummary.MainHero.SkillLevel, playerSummary.SubHero.Id, playerSummary.SubHero.Level, playerSummary.SubHero.SkillLevel);
                }
            }
        }

        // Hides the template after all clones have been made from it.
        rocketItem.SetActive(false);
    }

    public override void OnPreShow()
    {
        base.OnPreShow();
        this.textTitle.SetText(eLocalizationId.Multiplayer_Unlock_Title);
        this.textDescription1.SetText(eLocalizationId.Multiplayer_Unlock_Description1);
        this.textDescription2.SetText(eLocalizationId.Multiplayer_Unlock_Description2);
    }

	public override void OnPushed()
	{
		base.OnPushed();
		
		// Paired with the unsubscribe in OnPopped, so a popped panel no longer reacts to clicks.
		btnOK.AddUniqueEventHandler( this.OnBtnOKClicked );
	}
	
	public override void OnPopped()
	{
		base.OnPopped();

        btnOK.evClick -= this.OnBtnOKClicked;
	}

    IEnumerator AnimateFocusToRocket(float duration, Transform finalFocus, Transform firstFocus, UIMultiplayerRocketButton rocketBtn, UIMultiplayerRocketButton rocketBtnReal)
    {
        float beginTime = 0.0f;

        // Waits for the black background fade to finish before moving the camera.
        yield return JobManager.Instance.StartCoroutine(GuiHelper.Fade(GuiManager.Instance.GUIBackground.gameObject, duration, false, true, Color.black));

        while (beginTime < duration)
        {
            beginTime += Time.deltaTime;
            float t = Mathf.Clamp01(beginTime / duration);

            // Lerps from the camera's current position each frame, so the step shrinks as the
            // camera nears the target. The last frame uses t = 1, and MoveTo below snaps it
            // exactly.
            World.Instance.MoveTo(Vector2.Lerp(World.Instance.worldCamera.transform.position, firstFocus.position, t));
            yield return new WaitForEndOfFrame();
        }
        World.Instance.MoveTo(firstFocus.position);
        GuiManager.Instance.GUIBackground.gameObject.SetActive(false);

        yield return StartCoroutine(rocketBtn.PlayExplode());

        float time = 0.0f;
        // This loop runs for one second, but t uses duration. With 0.4, t reaches 1 after 0.4 s,
        // and for the rest of the second the camera is held on finalFocus.
        while (time < 1.0f)
        {
            time += Time.deltaTime;
            float t = Mathf.Clamp01(time / duration);
            
            World.Instance.MoveTo(Vector2.Lerp(World.Instance.worldCamera.transform.position, finalFocus.position, t));
            yield return new WaitForEndOfFrame();
        }
        World.Instance.MoveTo(finalFocus.position);

        // The panel closes only after both pans and the explosion have finished.
        GuiManager.Instance.CloseUIPanel();
    }

	private void MoveCameraFocusToRocket()
	{
		UIStageButton first = World.Instance.GetStageButton(eStageId.SBS_MULTIPLAYER_STAGE01.ToString());
		UIMultiplayerRocketButton second = World.Instance.GetMultiplayerRocketButton(eStageId.SBS_MULTIPLAYER_STAGE01.ToString());
		// The rocket button is the first focus and also the button that explodes; the stage button
		// is the final focus.
		StartCoroutine(AnimateFocusToRocket( .4f, first.transform, second.transform, second, second));
	}

	void OnBtnOKClicked(UIButton btn)
	{
		PlayerState.UpdateIsViewedMultiplayerPopup(true);
		// Set before the coroutine closes the panel, so the base class sees the flag at close
		// time.
		mutePanelSfx = true;
		PanelObject.SetActive(false);
		this.MoveCameraFocusToRocket();		
	}
}
