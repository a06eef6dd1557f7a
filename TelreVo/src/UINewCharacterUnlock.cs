/*
 * Presents a newly unlocked gacha character and then sends it into the gacha button. OnPreShow
 * formats the title and description from isHero and places the first id of unlockList, covered in
 * black, in the wrapper. Update then runs a small state machine: it wobbles the icon, reveals it
 * in colour with a VFX and a sound, scales it along UICharacterIn and starts the winning effect.
 * Pressing OK runs ShowAnimation, which grows the gacha button, flies the character into it along
 * a spline, shakes the button and closes the panel. RefreshGacha runs from Awake and chooses which
 * character gets the new marker.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UINewCharacterUnlock : UIPanel
{
	public UITextMeshShadow title						= null;
	public UITextMeshShadow description					= null;
	public AnimationCurve UICharacterIn					= null;

	protected float curTime								= 0f;
	public UICharSelect_Item wrapper					= null;
	
	public UICharacterCollection unlockedCharacters		= null;
	public Transform unlockedCharactersTransform		= null;
	
	public ParticleSystem winningVE 					= null;
	public ParticleSystem inboxVE 						= null;
	
	public ParticleSystem revealVfx						= null;
	public UIButton btnOK = null;

	public UIButton btnGatcha							= null;
	public UICharacterIcon gachaCharIcon				= null;
	public ex3DSprite gachaSprite						= null;
	public ex3DSprite gachaFaceSprite					= null;
	public ex3DSprite gachaFaceOutline					= null;
	
	public GameObject spotlight;
	
	[System.NonSerialized]
	public List<eCharacterId> unlockList = null;	// This is set externally
	[System.NonSerialized]
	public bool isHero = false;
	
	private string titleText;
	private string descriptionText;

	private float scaleVal = 0.0f;
	private float delay = 0f;
	/// <summary>
	/// Update's stage: 0 waits out delay, 1 starts the wobble, 2 wobbles for wobbleDuration, 3
	/// scales in and 4 idles. delay starts at 0, so stage 0 advances on the first frame.
	/// </summary>
	private int state = 0;
	private float wobbleDuration = 0.8f;
	/// <summary>
	/// Guards OK so that repeated presses cannot start ShowAnimation twice.
	/// </summary>
	private bool clicked = false;

	public override void Awake()
	{
		base.Awake();
		RefreshGacha();
	}
	
	public override void OnPushed()
	{
		base.OnPushed();
		
		if (btnOK != null) {
			btnOK.AddUniqueEventHandler(OnBtnOkClick);
		}
	}
	
	public override void OnPopped ()
	{
		if (btnOK != null) {
			btnOK.evClick -= OnBtnOkClick;
		}
		
		base.OnPopped ();
	}	
	
	private void OnBtnOkClick(UIButton src)
	{
		if(!clicked)
		{
			clicked = true;
			btnOK.gameObject.SetActive(false);
			StartCoroutine(ShowAnimation());
		}
	}

	public override void OnPreShow()
	{
		Localization loca = GameData.Instance.Localization;

		titleText = string.Format(loca.Get(eLocalizationId.Id_UI_NEW_GACHA),
			 									isHero?loca.Get(eLocalizationId.Id_HQ_AURACASTER):
		    									loca.Get(eLocalizationId.Id_HQ_SHADOWSEER));

		descriptionText = string.Format(loca.Get(eLocalizationId.Id_UI_NEW_GACHA_DESC),
			 									isHero?loca.Get(eLocalizationId.Id_HQ_AURACASTER):
		    									loca.Get(eLocalizationId.Id_HQ_SHADOWSEER));
		
		title.SetText(titleText);
		description.SetText(descriptionText);

		if(btnClose != null)
		{
			btnClose.SetText(eLocalizationId.LABEL_OK);
		}

		wrapper.SetCharacter(unlockList[0]);
		// The black cover hides who was unlocked until stage 2 of Update turns it white.
		wrapper.cover.color = Color.black;
	}
	
	public override void OnClose()
	{
		unlockedCharacters.Clear();
		
		winningVE.Stop();
	}

	void Update()
	{
		// Cases that return skip the scale-in. Cases 2 and 3 both reach it, so scaling already
		// begins while the icon wobbles, and curTime counts from the first wobble frame.
		switch(state){
		case 0:
			delay -= Time.deltaTime;
			if(delay <= 0f){
				state++;
				AudioUtils.FireCustomEvent(CustomAudioEvents.StarterHeroSelect);
			}
			return;
		case 1:
			wrapper.characterIcon.wobble = true;
			state++;
			return;
		case 2:
			wobbleDuration -= Time.deltaTime;
			if(wobbleDuration <= 0f){
				state++;
				wrapper.characterIcon.wobble = false;
				wrapper.cover.color = Color.white;
				ObjectPool.Instance.SpawnObject(revealVfx.gameObject, this.transform.position, null, "Gui");
				AudioUtils.FireCustomEvent(CustomAudioEvents.LockBlockSpawn2);
			}
			break;
		case 3:
			break;
		case 4:
		default:
			return;
		}
		
		curTime += Time.deltaTime;
		scaleVal = UICharacterIn.Evaluate(curTime);
		wrapper.transform.localScale = new Vector3(scaleVal, scaleVal, scaleVal);
	
		// After one second the curve is treated as done: the winning effect starts and the state
		// advances past 3, which stops further scaling.
		if(curTime > 1.0f){
			winningVE.gameObject.SetActive(true);
			winningVE.enableEmission = true;
			winningVE.Play();
			state++;
		}
	}
	
	public IEnumerator ShowAnimation()
	{
		// A three-point path from the character's spot, up 500 and 100 toward -z, ending 1 unit in
		// front of the gacha button.
		Spline.Path mainEndPath = new Spline.Path{
			path = new Vector3[]{
			wrapper.transform.position,
			wrapper.transform.position + Vector3.forward*(-100f) + Vector3.up*500,
			btnGatcha.transform.position + Vector3.forward*1f}
		};
		btnGatcha.gameObject.SetActive(true);
		btnGatcha.transform.localScale = Vector3.zero;
		yield return StartCoroutine(TransformUtils.LocalScaleTo(btnGatcha.transform, Vector3.zero, Vector3.one, 0.4f));
		
		// Invoke looks the method up by its name string, so renaming PlayCharMoveToInboxAudio
		// silently drops this sound.
		Invoke("PlayCharMoveToInboxAudio", 0.1f);
		
		// This call is not yielded, so the shrink to 0.2 over 0.5 s runs alongside the 0.7 s path
		// move.
		StartCoroutine(TransformUtils.LocalScaleTo(wrapper.transform, wrapper.transform.localScale, Vector3.one*0.2f, 0.5f));
		spotlight.SetActive(false);
		title.gameObject.SetActive(false);
		description.gameObject.SetActive(false);
		yield return StartCoroutine(TransformUtils.PathTo(wrapper.transform, mainEndPath, 0.7f, EasingType.Quadratic, true, true));
		inboxVE.gameObject.SetActive(true);
		inboxVE.Play();
		yield return StartCoroutine(TransformUtils.LocalShake(btnGatcha.transform, 5f, 5f, 0.6f, 0.033f));
		inboxVE.Stop();
		inboxVE.gameObject.SetActive(false);
		inboxVE.Clear();
		
		GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_NULL , eGUI_Control.GUI_NORMAL , true );
	}
	
	private void PlayCharMoveToInboxAudio()
	{
		AudioUtils.FireCustomEvent(CustomAudioEvents.MapSealBreakTail01);
	}
	
	public void RefreshGacha()
	{
		// Without a gacha button the method returns before reading any player data.
		if(btnGatcha == null)
		{
			return;
		}

		PlayerDto pDto = Player.Instance.UserState.Dto;
		InventoryDto inv = Player.Instance.UserState.Dto.Inventory;
		
		CharacterData charData = GameData.Instance.CharacterData;
		// This sprite is replaced at the end once the pick's own type is known.
		gachaSprite.textureInfo = btnGatcha.atlas.GetTextureInfoByName(
			isHero?"Gacha_Hero":"Gacha_Monster");

		List<ProgressionDto> pList = Player.Instance.UserState.Progression;
		
		List<eCharacterId> pool = GachaHelper.GetGachaList(pDto, pList, isHero, charData, GameData.Instance.ProgressionData);
		
		List<eCharacterId> excludeList = new List<eCharacterId>();
		
		eCharacterId fallbackPick = eCharacterId.NULL;
		eCharacterId pick = eCharacterId.NULL;
		// First pass: take the first pool entry that has a gacha requirement and is not yet in the
		// inventory. For example, in the pool [A no requirement, B owned, C unowned], C is picked.
		for(int i=0;i<pool.Count;i++)
		{ // new 표시를 붙일 캐릭터 고르기
			eCharacterId charId = pool[i];
			CharacterProperties chProp = charData.GetProperties(charId);
			if(chProp.gachaReqType != eUnlockRequireType.NULL)
			{
				CharacterDto chDto = InventoryHelper.GetCharacter(inv, charId);
				if(chDto == null)
				{
					pick = charId;
					break;
				}
			}
			excludeList.Add(charId);
		}
		
		if(pick == eCharacterId.NULL)
		{
			// Reached only when the first pass found nothing, so excludeList holds the whole pool.
			// It is sorted by requiredGachaLevelUpPoints, lowest first.
			excludeList.Sort(delegate(eCharacterId char_1, eCharacterId char_2){
				CharacterProperties char_1_Prop = charData.GetProperties(char_1);
				CharacterProperties char_2_Prop = charData.GetProperties(char_2);
				return char_1_Prop.requiredGachaLevelUpPoints - char_2_Prop.requiredGachaLevelUpPoints;
			});
			// Walks from the highest requirement down and picks the first unowned entry.
			// fallbackPick keeps the first owned entry met, which is the highest one. Example:
			// owned A=10 and B=30 sort to [A,B]; B becomes fallback, A is also owned, so B is
			// picked.
			for(int i=excludeList.Count-1;i>=0;i--)
			{
				CharacterDto chDto = InventoryHelper.GetCharacter(inv, excludeList[i]);
				if(chDto == null)
				{
					pick = excludeList[i];
					break;
				}
				if(fallbackPick == eCharacterId.NULL)
				{
					fallbackPick = excludeList[i];
				}
			}
			
			// If the pool is empty, pick stays eCharacterId.NULL and is passed to
			// GetProperties below.
			if(pick == eCharacterId.NULL)
			{
				pick = fallbackPick;
			}
		}
		
		CharacterProperties pickProp = charData.GetProperties(pick);
		gachaSprite.textureInfo = btnGatcha.atlas.GetTextureInfoByName(CharacterData.IsHero(pickProp.type)?
			"Gacha_Hero":"Gacha_Monster");
		gachaFaceSprite.textureInfo = btnGatcha.atlas.GetTextureInfoByName(CharacterData.IsHero(pickProp.type)?"tab_hero":"tab_monster");
		gachaFaceOutline.textureInfo = btnGatcha.atlas.GetTextureInfoByName(CharacterData.IsHero(pickProp.type)?"tab_hero":"tab_monster");

		// Records the chosen character as a new unlock, together with whether it is a hero.
		PlayerState.UpdateNewCharacterUnlock(pick, true, CharacterData.IsHero(pickProp.type));
	}
}
