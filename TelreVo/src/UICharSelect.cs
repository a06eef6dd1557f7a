/*
 * Runs the character pick screen. One path, OnPreShow, picks a random character, and OpenSimple
 * plays a reveal of it that ends on the lunchbox animation. The other path, SetupWithSelection,
 * lays out five characters as a carousel. There, charIndex maps each character to a layout slot,
 * whose position and scale are kept in translation and scale, and the character in slot 1 counts
 * as selected. Update turns horizontal drags into DragToPosition or LerpToPosition, and the arrow
 * buttons also call LerpToPosition. ToggleActive moves the buttons and characters between the
 * browse view and the confirm view, and OnBtnCloseClick runs Open. SendSelectionResult sends
 * characters[selectedIndex] to the server and raises OnCharacterSelected when the reply arrives.
 */
using UnityEngine;
using System.Collections;
using TelreVo.Game;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo;
using TelreVo.Math;
using TelreVo.Net;

public class UICharSelect : UIPanel {
	
	public delegate void CharacterSelectedEventHandler();
	public event CharacterSelectedEventHandler OnCharacterSelected;
	
	/// <summary>
	/// The order of this array matters: entry i belongs to charTrans[i] and charItems[i].
	/// </summary>
	public static eCharacterId[] characters = new eCharacterId[]
	{
		eCharacterId.CBS_CHAR_FOOD_HERO_001,
			eCharacterId.CBS_CHAR_FOOD_HERO_002,
			eCharacterId.CBS_CHAR_FOOD_HERO_003,
			eCharacterId.CBS_CHAR_FOOD_HERO_004,
			eCharacterId.CBS_CHAR_FOOD_HERO_005,
	};
	
	public UITextIcon titleText;
	public UIButton leftBtn;
	public UIButton rightBtn;
	public UIButton selectCharBtn;
	public UIButton cancelCharBtn;
	public UITextMeshShadow confirmText;
	public ex3DSprite ribbon;
	public UnityEngine.GameObject confettiFx;

	public UITextMeshShadow charName;
	public UITextMeshShadow charIngredient;
	
	int selectedIndex;
	float lastDir = 0;
	Vector2 lastTouch;
	Vector2 touchPos;
	
	/// <summary>
	/// The Start values are the buttons' positions in the scene, and the Target values are points
	/// far off screen that SetupWithSelection works out.
	/// </summary>
	Vector3 btnSelectStartPos, btnCloseStartPos, btnCancelStartPos;
	Vector3 btnSelectTargetPos, btnCloseTargetPos, btnCancelTargetPos;
	
	/// <summary>
	/// This stays false until FlyIn finishes, so drags are ignored while the views are moving.
	/// </summary>
	bool enableInput = false;
	
	public GameObject skillContainer;
	public UITextIcon skillTitle;
	public UITextIcon skillDescText;
	
	public Transform[] charTrans = new Transform[5];
	public Transform gachaTransform;
	UICharSelect_Item[] charItems = new UICharSelect_Item[5];
	Vector3[] translation = new Vector3[5];
	Vector3[] translationOffScreen = new Vector3[5];
	Vector3[] scale = new Vector3[5];
	/// <summary>
	/// charIndex[i] is the layout slot where character i sits, and it starts as the identity
	/// mapping.
	/// </summary>
	int[] charIndex = new int[]{0,1,2,3,4};
	
	public UICharacterIcon selectedCharacterIcon;
	public UILunchBox_ElementPair lunchbox;
	
	public override void OnPushed()
	{
		// This is paired with the removal in OnPopped, so the close handler is bound only between
		// push and pop.
		btnClose.AddUniqueEventHandler(OnBtnCloseClick);
	}
	
	public override void OnPopped()
	{
		btnClose.evClick -= OnBtnCloseClick;
	}
	
	void SetupSimple () {
		// Random.Range with int arguments leaves out the upper bound, so the result is a valid
		// index from 0 to 4.
		selectedIndex = Random.Range(0, charTrans.Length);
		for(int charCount = 0; charCount < charTrans.Length; charCount++){
			charItems[charCount] = charTrans[charCount].GetComponentInChildren<UICharSelect_Item>();
			charItems[charCount].SetCharacter(characters[charCount], 1);
		}
	}
	
	void SetupWithSelection () {
		titleText.SetText(eLocalizationId.ID_MENU_INITIAL_CHARACTER_SELECTION, UITextIcon.eHintBubble.WHITE_BUBBLE);
		selectCharBtn.SetText(eLocalizationId.ID_MENU_SELECT_CHARACTER);
		confirmText.SetText(eLocalizationId.ID_MENU_INITIAL_CHARACTER_SELECTION_CONFIRM);
		cancelCharBtn.SetText(eLocalizationId.LABEL_CANCEL);
		selectCharBtn.AddUniqueEventHandler(OnBtnSelectClick);
		cancelCharBtn.AddUniqueEventHandler(OnBtnCancelClick);
		
		for(int charCount = 0; charCount < charTrans.Length; charCount++){
			translation[charCount] = charTrans[charCount].localPosition;
			translationOffScreen[charCount] = charTrans[charCount].localPosition;
			// Slots at x 0 leave by moving up 100 units, and the rest move 2000 units outward on
			// the side they are already on.
			if(charTrans[charCount].localPosition.x == 0) translationOffScreen[charCount].y += 100;
			else translationOffScreen[charCount].x += Mathf.Sign(charTrans[charCount].localPosition.x) * 2000;
			scale[charCount] = charTrans[charCount].localScale;
		}
		
		for(int charCount = 0; charCount < charTrans.Length; charCount++){
			charItems[charCount] = charTrans[charCount].GetComponentInChildren<UICharSelect_Item>();
			charItems[charCount].SetCharacter(characters[charCount], 1);
		}
		
		// Each button starts at its scene position, and its off-screen target is then set apart
		// from it: 1000 units down for the select button, 2000 right for close and 2000 left for
		// cancel.
		btnSelectStartPos = btnSelectTargetPos = selectCharBtn.transform.localPosition;
		btnSelectTargetPos.y = btnSelectTargetPos.y-1000;
		
		btnCloseStartPos = btnCloseTargetPos = btnClose.transform.localPosition;
		btnCloseTargetPos.x = btnCloseTargetPos.x+2000;
		btnCancelStartPos = btnCancelTargetPos = cancelCharBtn.transform.localPosition;
		btnCancelTargetPos.x = btnCancelTargetPos.x-2000;
		
		// This starts in the browse view: FlyIn brings the select button and the characters on
		// screen, sends close and cancel away, and then turns on input.
		ToggleActive(false);
		
		gachaTransform.gameObject.SetActive(false);
	}
	public override void OnPreShow()
	{
		SetupSimple();
		AudioUtils.OnlyPlaylistController.TriggerPlaylistClip("BGM_STAGE_TUTORIAL_01");
		StartCoroutine(OpenSimple());
	}
	
	public override void OnShow()
	{
	}
	
	void OnBtnLeftClick(UIButton btn)
	{
		leftBtn.isEnabled = rightBtn.isEnabled = false;
		StartCoroutine(LerpToPosition(1));
	}
	
	void OnBtnRightClick(UIButton btn)
	{
		leftBtn.isEnabled = rightBtn.isEnabled = false;
		StartCoroutine(LerpToPosition(-1));
	}
	
	void OnBtnCloseClick(UIButton btn)
	{
		// In this flow the close button confirms the choice (ToggleActive labels it as the select
		// text), so the confirm controls are hidden and the gacha container is shown before Open
		// runs.
		btnClose.SetActive(false);
		cancelCharBtn.SetActive(false);
		confirmText.SetActive(false);
		gachaTransform.gameObject.SetActive(true);
		StartCoroutine(Open());
	}
	
	void SetCharacter () {
		// The ingredient line is set only when the character has an ingredient list, so otherwise
		// it keeps its earlier text.
		CharacterProperties props = GameData.Instance.CharacterData.GetProperties(characters[selectedIndex]);
		
		eElementTypeId elementType = props.elementType;
		Color spriteColor = ElementColor.GetElementColor(elementType);
		
		ribbon.color = spriteColor;
		charName.SetText(props.names[0]);

		if(props.ingredients != null)
		{
			charIngredient.SetText(GameData.Instance.Localization.Get(props.ingredients[0]));
			charIngredient.SetColor(ElementColor.GetWrapperTextColor(elementType));
		}
	}
	
	IEnumerator OpenSimple () {
		SetCharacter();
		
		// This waits 1 second of scaled time before the reveal starts.
		float t = 0;
		
		while(t < 1){
			t += Time.deltaTime / 1f;
			yield return null;
		}	
		
		// The character starts 1500 units below its end point and rises into place over 0.25 s on
		// the transition-in curve.
		yield return StartCoroutine(Translate(charTrans[selectedIndex], -Vector3.up*1500f-Vector3.forward*1500f, -Vector3.forward*1500f, 0.25f, CurveHelper.Instance.UIPanelTransitionIn, 0, null));
		
		t = 0;
		while(t < 1){
			t += Time.deltaTime / 0.5f;
			yield return null;
		}
		// The idle animation is stopped so it does not overwrite the transforms that OpenAnimation
		// drives.
		charItems[selectedIndex].animation.Stop();

		yield return StartCoroutine(charItems[selectedIndex].OpenAnimation());
		
		AudioUtils.FireCustomEvent ("ConfettiBlast");
		confettiFx.SetActive(true);
		
		charItems[selectedIndex].SetActive(false);
		lunchbox.SetElement(GameData.Instance.CharacterData.GetCharacterElementType(characters[selectedIndex]));
		selectedCharacterIcon.Set(characters[selectedIndex], 0);
		
		animation.Play("UICharacterSelectToLunchbox");
	}
	
	IEnumerator Open () {
		// The four characters that were not picked are dropped into the gacha container from 2000
		// units above. Their start times are staggered by count*0.25 s, giving 0, 0.25, 0.5 and
		// 0.75 s, and each landing replays the gacha squash.
		int selected_char_idx = GetSelectedCharacterIndex();
		
		int count = 0;
		for(int charCount = 0; charCount < charTrans.Length; charCount++){
			if(charCount != selected_char_idx){
				charTrans[charCount].SetParent(gachaTransform);
				charTrans[charCount].localPosition = 2000 * Vector3.up;
				StartCoroutine(
					Translate(
						charTrans[charCount], 
						2000*Vector3.up, 
						Vector3.zero, 
						0.5f, 
						CurveHelper.Instance.UIPanelTransitionOut, 
						count * 0.25f,
						delegate { gachaTransform.animation.Stop(); gachaTransform.animation.Play("UICharacterSelectGachaSquash"); }
						)
				);
				StartCoroutine(
					Scale(
						charTrans[charCount], 
						Vector3.one, 
						Vector3.one*0.2f, 
						0.5f, 
						CurveHelper.Instance.UIPanelTransitionOut, 
						count * 0.25f,
						null
						)
				);
				count++;
			}
		}
		
		// After 1.5 s the gacha container slides 1000 units down and the skill panel shrinks away,
		// while the picked item plays its opening animation.
		StartCoroutine(Translate(gachaTransform, Vector3.down*1000, 0.5f, CurveHelper.Instance.UIPanelTransitionOut, 1.5f, null));
		StartCoroutine(Scale(skillContainer.transform, Vector3.one, Vector3.zero, 0.5f, CurveHelper.Instance.UIPanelTransitionOut, 1.5f, null));
		
		yield return StartCoroutine(charItems[selected_char_idx].OpenAnimation());
		
		charItems[selected_char_idx].SetActive(false);
		lunchbox.SetElement(GameData.Instance.CharacterData.GetCharacterElementType(characters[selected_char_idx]));
		selectedCharacterIcon.Set(characters[selected_char_idx], 0);
		
		animation.Play("UICharacterSelectToLunchbox");
	}
	
	IEnumerator CharacterToLunchbox (float duration) {
		// This only waits duration seconds of scaled time.
		float t = 0;
		
		while(t < 1){
			t += Time.deltaTime / duration;
			yield return null;
		}
	}
	
	public void SendSelectionResult(){
		Connection.Instance.Server.SelectCharacterInitial(
			characters[selectedIndex],
			new ResponseCallback( delegate( Response res )
			                     		{
				GetPlayerResponseDto resp = res.Object as GetPlayerResponseDto;
				// The reply is cast with as, so a reply of another type reaches
				// InitializeFromServerLocal as null.
				Player.Instance.InitializeFromServerLocal( resp );	
				OnCharacterSelected();
			}),
			null
			);
		// The map music starts at once, without waiting for the server reply.
		AudioUtils.PlayInSequence(true, "BGM_MAP_DEFAULT_00");	
	}
	
	void ToggleActive (bool state) {
		confirmText.gameObject.SetActive(state);
		titleText.gameObject.SetActive(!state);
		
		int index = GetSelectedCharacterIndex();
		for(int charCount = 0; charCount < charTrans.Length; charCount++){
			if(index == charCount)
				charItems[charCount].selectionSticker.SetActive(state);
		}
		
		btnClose.SetText(eLocalizationId.ID_MENU_SELECT_CHARACTER);
		cancelCharBtn.SetText(eLocalizationId.LABEL_CANCEL);
		
		float duration = 0.25f;
		// This stops every coroutine on this component, including unfinished tweens, so fly-in and
		// fly-out never drive the same transforms at once.
		StopAllCoroutines();
		
		if(state)
			StartCoroutine(FlyOut(duration));
		else
			StartCoroutine(FlyIn(duration));
	}
	
	IEnumerator FlyOut (float duration) {
		enableInput = false;
		
		int index = GetSelectedCharacterIndex();
		
		StartCoroutine(Translate(selectCharBtn.transform, btnSelectStartPos, btnSelectTargetPos, duration, CurveHelper.Instance.UIPanelTransitionOut));
		for(int charCount = 0; charCount < charTrans.Length; charCount++){
			if(charCount == index){
				int currIndex = charCount;
				// Only the selected character shrinks to 0.8 and then plays its squash. currIndex
				// copies the loop variable so that the delegate sees this index and not the value
				// after the loop.
				StartCoroutine(Scale(charTrans[charCount], Vector3.one, Vector3.one*0.8f, duration, CurveHelper.Instance.UIPanelTransitionOut, 0, 
				                     delegate {
					charTrans[currIndex].animation.Play("UICharacterSelectWrapperSquash");
				}));
			}
			StartCoroutine(Translate(charTrans[charCount], translation[charIndex[charCount]], translationOffScreen[charIndex[charCount]], duration, CurveHelper.Instance.UIPanelTransitionOut));
		}
		// Close and cancel come from their off-screen targets back to their start positions, which
		// is the reverse of FlyIn.
		StartCoroutine(Translate(btnClose.transform, btnCloseTargetPos, btnCloseStartPos, duration, CurveHelper.Instance.UIPanelTransitionIn));
		StartCoroutine(Translate(cancelCharBtn.transform, btnCancelTargetPos, btnCancelStartPos, duration, CurveHelper.Instance.UIPanelTransitionIn));
		yield return StartCoroutine(DisplaySkill(true, duration));
	}
	
	IEnumerator FlyIn (float duration) {
		int index = GetSelectedCharacterIndex();
		
		StartCoroutine(Translate(selectCharBtn.transform, btnSelectTargetPos, btnSelectStartPos, duration, CurveHelper.Instance.UIPanelTransitionOut));
		for(int charCount = 0; charCount < charTrans.Length; charCount++){
			if(charCount == index){
				StartCoroutine(Scale(charTrans[charCount], Vector3.one*0.8f, Vector3.one, duration, CurveHelper.Instance.UIPanelTransitionIn, 0, null));
			}
			StartCoroutine(Translate(charTrans[charCount], translationOffScreen[charIndex[charCount]], translation[charIndex[charCount]], duration, CurveHelper.Instance.UIPanelTransitionOut));
		}
		StartCoroutine(Translate(btnClose.transform, btnCloseStartPos, btnCloseTargetPos, duration, CurveHelper.Instance.UIPanelTransitionIn));
		StartCoroutine(Translate(cancelCharBtn.transform, btnCancelStartPos, btnCancelTargetPos, duration, CurveHelper.Instance.UIPanelTransitionIn));
		yield return StartCoroutine(DisplaySkill(false, duration));
		enableInput = true;
	}
	
	IEnumerator DisplaySkill (bool show, float duration) {
		skillContainer.SetActive(true);
		skillContainer.transform.localScale = Vector3.one*1.4f;
		
		Localization loc = GameData.Instance.Localization;
		CharacterData charData = GameData.Instance.CharacterData;
		SkillData skillData = GameData.Instance.SkillData;
		
		eCharacterId characterId = characters[GetSelectedCharacterIndex()];
		CharacterProperties char_prop = charData.GetProperties(characterId);
		eSkillId skillId = char_prop.skillId;
		SkillProperties skill_prop = skillData.GetProperties(skillId);
		
		
		string skillIconText = loc.Get(eLocalizationId.ID_MENU_SKILL_COLON);
		// This token is embedded in the title text between the skill label and the skill name.
		string skillFontpic = " ^FONTPIC_UI_SKILL^ ";
		string skillName = loc.Get(skill_prop.Names[Mathf.Clamp(0, 0, 2)]);
		skillTitle.SetText( skillIconText + skillFontpic + skillName, UITextIcon.eHintBubble.WHITE_BUBBLE );
		skillTitle.SetSkinColor( UITextMeshShadow.SkinColor.DarkOrangeNoShadow, 0 );
		
		int display_skill_lv = 1;
		
		string nameStr = string.Empty;
		string ingreStr = string.Empty;
		loc.Get( characterId, display_skill_lv, ref nameStr, ref ingreStr );
		
		skillDescText.SetText(  skillData.GetAltDesc( skill_prop, display_skill_lv ), UITextIcon.eHintBubble.WHITE_BUBBLE );
		
		float t = 0;
		while(t < 1){
			t += Time.deltaTime/duration;
			// This scales the panel from 0 to 1.4 when showing and from 1.4 to 0 when hiding, and
			// the final frame's t may pass 1.
			skillContainer.transform.localScale = 
				show ? TelreVo.Math.Utils.Lerp(Vector3.zero, Vector3.one*1.4f, CurveHelper.Instance.UIPanelTransitionIn.Evaluate(t*CurveHelper.Instance.UIPanelTransitionIn.keys[CurveHelper.Instance.UIPanelTransitionIn.length-1].time))
						:TelreVo.Math.Utils.Lerp(Vector3.one*1.4f, Vector3.zero, CurveHelper.Instance.UIPanelTransitionOut.Evaluate(t*CurveHelper.Instance.UIPanelTransitionIn.keys[CurveHelper.Instance.UIPanelTransitionIn.length-1].time));
			yield return null;
		}
	}
	
	IEnumerator Scale(Transform obj, Vector3 from, Vector3 to, float duration, AnimationCurve curve, float delay=0, System.Action completeCallback=null){
		
		float t = 0;
		// The delay is counted in scaled time, but the tween itself runs on unscaled time, so a
		// paused timeScale holds the delay but not the animation.
		while(t < delay){
			t += Time.deltaTime;
			yield return null;
		}
		
		t = 0;
		while(t < 1){
			t += Time.unscaledDeltaTime / duration;
			
			// Multiplying t by the time of the curve's last key maps a 0..1 progress value across
			// the whole curve, whatever its length.
			obj.localScale = TelreVo.Math.Utils.Lerp(from, to, curve.Evaluate(t*curve.keys[curve.length-1].time));
			yield return null;
		}
		// t can step past 1 on the last frame, so the end value is set exactly.
		obj.localScale = to;
		if(completeCallback != null) completeCallback();
	}
	
	IEnumerator Translate(Transform obj, Vector3 dir, float duration, AnimationCurve curve, float delay=0, System.Action completeCallback=null){
		float t = 0;
		while(t < delay){
			t += Time.deltaTime;
			yield return null;
		}
		
		t = 0;
		// The start is read after the delay, so the move is relative to where the object is at
		// that moment, and it ends at that point plus dir.
		Vector3 startPos = obj.localPosition;
		Vector3 endPos = obj.localPosition+dir;
		while(t < 1){
			t += Time.unscaledDeltaTime / duration;
			
			obj.localPosition = TelreVo.Math.Utils.Lerp(startPos, endPos, curve.Evaluate(t*curve.keys[curve.length-1].time));
			yield return null;
		}
		obj.localPosition = endPos;
		if(completeCallback != null) completeCallback();
	}
	
	IEnumerator Translate(Transform obj, Vector3 from, Vector3 to, float duration, AnimationCurve curve, float delay=0, System.Action completeCallback=null){
		float t = 0;
		while(t < delay){
			t += Time.deltaTime;
			yield return null;
		}
		
		t = 0;
		while(t < 1){
			t += Time.unscaledDeltaTime / duration;
			
			obj.localPosition = TelreVo.Math.Utils.Lerp(from, to, curve.Evaluate(t*curve.keys[curve.length-1].time));
			yield return null;
		}
		obj.localPosition = to;
		if(completeCallback != null) completeCallback();
	}
	
	void OnBtnCancelClick (UIButton btn) {
		ToggleActive(false);
	}
	
	void OnBtnSelectClick (UIButton btn) {
		ToggleActive(true);
	}
	
	int GetSelectedCharacterIndex(){
		// This returns the character sitting in slot 1. If no entry equals 1, the loop runs out
		// and the result is charIndex.Length, which is 5.
		int charCount = 0;
		
		for(charCount=0; charCount < charIndex.Length; charCount++)
			if(charIndex[charCount] == 1) break;
		return charCount;
	}
	
	public UICharSelect_Item GetSelectedCharacterItem () {
		int index = GetSelectedCharacterIndex();
		return charItems[index];
	}
	
	void Update () {
		for(int touchCount = 0; touchCount < InputManager.Instance.Touches.Count; touchCount++){
			// Only the first finger is tracked.
			if(InputManager.Instance.Touches[touchCount].fingerId != 0) continue;
			if(InputManager.Instance.Touches[touchCount].phase == TouchPhase.Began) touchPos = InputManager.Instance.Touches[touchCount].position;
			// dir is the drag distance since the touch began, in units of half the screen width.
			// For example, on a 1080-wide screen a 270 px drag to the right gives 0.5.
			float dir = (InputManager.Instance.Touches[touchCount].position - touchPos).x / (Screen.width/2);
			// lastDir keeps the last horizontal movement that was not zero, so a finger lifted
			// without moving still has a direction.
			lastDir = (InputManager.Instance.Touches[touchCount].position - lastTouch).x==0?lastDir:InputManager.Instance.Touches[touchCount].position.x - lastTouch.x;
			
			if(dir != 0 && enableInput){
				if(InputManager.Instance.Touches[touchCount].phase == TouchPhase.Ended ||
					InputManager.Instance.Touches[touchCount].phase == TouchPhase.Canceled){
					// When the last movement goes against the overall drag, the carousel snaps
					// back: it runs the reverse step from progress 1-|dir|. For example, dir 0.3
					// with the finger last moving left gives direction -1 and a start at t 0.7.
					// Otherwise it finishes the step in the direction of the drag, starting at
					// |dir|.
					if(Mathf.Sign(lastDir) != Mathf.Sign(dir)) 
						StartCoroutine(
							LerpToPosition(
								(int)Mathf.Sign(lastDir), 
								1-Mathf.Abs(dir),
								false
								)
							);
					else
						StartCoroutine(
							LerpToPosition(
								(int)Mathf.Sign(dir), 
								Mathf.Abs(dir)
								)
							);
				}
				else
					DragToPosition(
						(int)Mathf.Sign(dir), 
						Mathf.Abs(dir)
						);
			}
			lastTouch = InputManager.Instance.Touches[touchCount].position;
			
			// Once a drag passes half a screen, the start point moves by half a screen, so dir
			// counts again from the next step.
			if(Mathf.Abs(dir) > 1)
				touchPos += Vector2.right*Mathf.Sign(dir)*(Screen.width/2);
		}
	}
	
	void DragToPosition (int direction, float t) {
		int[] swapIndex = new int[5];
		for(int charCount = 0; charCount < charIndex.Length; charCount++){
			// The slot indexes wrap within 0 to 4: with charIndex {0,1,2,3,4} and direction 1,
			// swapIndex is {1,2,3,4,0}.
			swapIndex[charCount] = charIndex[charCount] + direction;
			if(swapIndex[charCount] == -1) swapIndex[charCount] = 4;
			else if(swapIndex[charCount] == 5) swapIndex[charCount] = 0;
		}
		
		for(int charCount = 0; charCount < charIndex.Length; charCount++){
			charTrans[charCount].localPosition = Vector3.Lerp(translation[charIndex[charCount]], translation[swapIndex[charCount]], t);
			charTrans[charCount].localScale = Vector3.Lerp(scale[charIndex[charCount]], scale[swapIndex[charCount]], t);
		}
		// The new slots are kept only when t passes 1, and the wrap above only handles a change of
		// ±1 per step.
		if(t > 1) charIndex = swapIndex;
	}
	
	IEnumerator LerpToPosition (int direction, float t=0f, bool forward=true) {
		AudioUtils.FireCustomEvent("ItemSelect");
		
		float lerpSpeed = 0.1f;
		
		int[] swapIndex = new int[5];
		for(int charCount = 0; charCount < charIndex.Length; charCount++){
			// For the reverse step, charIndex is first moved to the neighbouring slot (current
			// minus direction) and then animated back to the current slot. Starting at t lines
			// this up with the point where the partial drag left the carousel.
			if(!forward){
				swapIndex[charCount] = charIndex[charCount];
				charIndex[charCount] -= direction;
				if(swapIndex[charCount] == -1) swapIndex[charCount] = 4;
				else if(swapIndex[charCount] == 5) swapIndex[charCount] = 0;
				
				if(charIndex[charCount] == -1) charIndex[charCount] = 4;
				else if(charIndex[charCount] == 5) charIndex[charCount] = 0;
			}else{
				swapIndex[charCount] = charIndex[charCount] + direction;
				if(swapIndex[charCount] == -1) swapIndex[charCount] = 4;
				else if(swapIndex[charCount] == 5) swapIndex[charCount] = 0;
			}
		}
		while(t < 1){
			// With lerpSpeed 0.1 a full step takes about 0.1 s at timeScale 1, and it stops while
			// timeScale is 0.
			t += Time.deltaTime * (Time.timeScale/lerpSpeed);
			for(int charCount = 0; charCount < charIndex.Length; charCount++){
				charTrans[charCount].localPosition = Vector3.Lerp(translation[charIndex[charCount]], translation[swapIndex[charCount]], t);
				charTrans[charCount].localScale = Vector3.Lerp(scale[charIndex[charCount]], scale[swapIndex[charCount]], t);
			}
			yield return null;
		}
		charIndex = swapIndex;
		
		t = 0;
		
		int currIndex = 0;
		for(int charCount = 0; charCount < charIndex.Length; charCount++){
			// The character that ends in a slot with scale x of at least 1 is the one that gets
			// the pulse, and if several match the last one counts.
			if(scale[charIndex[charCount]].x >= 1) currIndex = charCount;
		}
		while(t < 1){
			t += Time.unscaledDeltaTime / lerpSpeed;
			// The scale rises from 1 to 1.25 and back over 0.1 s of unscaled time, then it is
			// reset to exactly 1.
			charTrans[currIndex].localScale = Vector3.one*(1+Mathf.Sin(Mathf.PI * t) * 0.25f);
			yield return null;
		}
		charTrans[currIndex].localScale = Vector3.one;
	}
	
}
