/*
 * Plays the animated block line-up shown before a stage starts. Callers can set up the static hex
 * background and friend icon before the panel is pushed. OnPreShow builds six slots, each with an
 * icon, a hex mesh and an ice overlay: slot 0 is the friend, and slots 1 to 5 hold the lunch-box
 * main characters by element. OnShow runs PlayAnimation, which slides in the friend, then pops in
 * each icon while its hex shrinks and shuffles faces for elements with no chosen main. It then
 * shakes the ice, shows the leader flag and ability description over the leader's element, and
 * scales everything out before closing. The skip button sets skipToEnd, which the tween and wait
 * coroutines check so they can jump to their end states.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;

public class UIPostStartStageAnimation : UIPanel
{
	public UICharacterIcon		charIconTemplate;
	public Transform			shifter;
	public UIButton				btnSkip;
	
	public UITransition			leaderFlagTransition;
    public UITransition			leaderAbilityDescTransition;
    /// <summary>
    /// Read in PlayAnimation as a slot index into elementIcons, so the element value must lie in 0
    /// to 5.
    /// </summary>
    eElementTypeId              leaderElement;
    public UITextMeshShadow     leaderAbilityNameText;
    public UITextIcon           leaderAbilityDescText;

	/// <summary>
	/// These four arrays have six entries each, indexed by slot. Slot 0 is the friend, and slots 1
	/// to 5 match the block and element values.
	/// </summary>
	UICharacterIcon[]			 elementIcons;
	Transform[]                  elementHex;
	SpriteRenderer[]			 elementIce;
	bool[]                       playShuffleAnim;
	bool					     skipToEnd;
	/// <summary>
	/// Per slot, four candidate faces (main, sub and two random ones of the same element) that
	/// ShuffleAnim cycles through. Entries for slots without a lunch item stay null.
	/// </summary>
	Sprite[][]				     faces;
	/// <summary>
	/// One event per slot, fired in order as each slot's icon pops in.
	/// </summary>
	string[]					 blockSetAudioEvents = new string[] 
	{ 
		"PrestageBlocksB", 
		"PrestageBlocksC", 
		"PrestageBlocksD", 
		"PrestageBlocksE", 
		"PrestageBlocksF", 
		"PrestageBlocksG" 
	};

	#region Static data accessors
	
	public static Transform HexBackground { get; set; }
	public static UICharacterIcon FriendChar { get; set; }
	public static eStageId StageId { get; set; }
	public static eElementTypeId DefaultElement { get; private set; }
	
	#endregion
	
	public override string debugName()
	{
		return "UIPostStartStageAnimation";
	}
	
	/// <summary>
	/// Places a red hex mesh on the Gui layer, one z unit below the GUI background and scaled to
	/// 4000. OnPreShow reads HexBackground without a null check, so this must run before the panel
	/// shows.
	/// </summary>
	public static void CreateHexBackground()
	{
		Transform rocketBG_Hex = HexUtils.CreateHexMesh();
		rocketBG_Hex.gameObject.layer = LayerMask.NameToLayer("Gui");
		Vector3 pos = GuiManager.Instance.GUIBackground.position;
		pos.z--;
		rocketBG_Hex.position = pos;
		rocketBG_Hex.localScale = new Vector3(4000,4000,0);
		HexBackground = rocketBG_Hex;
	}
	
	public static void DestroyHexBackground()
	{
		if(HexBackground != null)
			Destroy(HexBackground.gameObject);
	}
	
	/// <summary>
	/// Unparents the friend icon so PlayAnimation can slide it in world space and then attach it to
	/// the shifter.
	/// </summary>
	public static void AddFriendChar(UICharacterIcon mainCharacter)
	{
		FriendChar = mainCharacter;
        FriendChar.transform.parent = null;
        FriendChar.OnRemoveClipping(false);
	}
	
	public override void OnPushed()
	{
		base.OnPushed();
		btnSkip.AddUniqueEventHandler(SkipToEnd);
	}
	
	public override void OnPopped()
	{
		base.OnPopped();
		btnSkip.RemoveEventHandler(SkipToEnd);
	}
	
	public override void OnPreShow()
	{
		AudioUtils.FireCustomEvent("PrestageBlocksBuildup");
		
		HexBackground.renderer.material.color = Color.red;
		
		// Puts the background at the panel's z plus one.
		Vector3 shifterPos = Vector3.forward;
		shifterPos.z += this.transform.position.z;
		HexBackground.position = shifterPos;
		
		if(FriendChar == null)
		{
			// Without a friend set by AddFriendChar, the default friend block's character is used
			// at skill level 1.
			FriendChar = CreateCharIcon(Friends.DefaultMainFriendBlock.Id, 1);
		}
		
		List<CharacterProperties> propList = GetRandomisedGachaList();
		
		faces = new Sprite[6][];
		playShuffleAnim = new bool[6];
		
		// Indexed by element minus one, so a lunch item of element 3 fills characters[2], while
		// its faces and shuffle flag use index 3. The DTO selection list is read at the same index
		// as the lunch items and must be at least as long.
		Character[] characters = new Character[5];
		List<LunchBoxItem> lunchItems = Player.Instance.UserState.StageLunchBoxItems;
        List<LunchBoxItemDto> lunchItemDtoList = Player.Instance.UserState.Dto.LunchBoxSelection;
		//save existing characters
		for(int i = 0; i < lunchItems.Count; ++i)
		{
			LunchBoxItem item = lunchItems[i];
            LunchBoxItemDto lunchItemDto = lunchItemDtoList[i];
			characters[(int)item.Element - 1] = item.Main;

            // A lunch item whose DTO has no main character chosen gets the face-shuffle animation.
            if (lunchItemDto.MainCharacter == eCharacterId.NULL)
                playShuffleAnim[(int)item.Element] = true;

			faces[(int)item.Element] = GetElementFaces(item, propList);
		}
		
		// get all of the characterProperties for every element, check that Character list if we have the Character for 
		// that element, otherwise roll randomly from the current gacha list.
		
		int layerIndex = LayerMask.NameToLayer("Gui");
		elementIcons = new UICharacterIcon[6];
		elementHex = new Transform[6];
		elementIce = new SpriteRenderer[6];
		for(int i = 0; i < 6; ++i)
		{
			elementHex[i] = HexUtils.CreateHexMesh();
			elementHex[i].gameObject.layer = layerIndex;
            elementHex[i].transform.parent = shifter;
            elementHex[i].transform.localScale = new Vector3(5000, 5000, 1);
			if(i != 0)
			{
				// Slots 1 to 5 read characters[i - 1], so every element from 1 to 5 needs a lunch
				// item, or this dereferences null.
				elementIcons[i] = CreateCharIcon(characters[i - 1].Id, characters[i-1].Dto.SkillLevel);
                Color color = GameConfig.Instance.GetBlockIdColor((BlockId)i);
				elementHex[i].renderer.material.color = color;
				elementIcons[i].transform.parent = shifter;
			
				// Icons line up leftwards 300 units apart, for example slot 3 at x = -900, with
				// each hex one unit further along z.
				elementIcons[i].transform.localPosition = new Vector3(-300 * i, 0, 2);
				elementHex[i].transform.localPosition = elementIcons[i].transform.localPosition + Vector3.forward;
				
				elementIce[i] = elementIcons[i].transform.FindChild("Ice").GetComponent<SpriteRenderer>();
				// The ice overlay is the block colour at half alpha.
				color.a = .5f;
				elementIce[i].color = color;
			}
			else
			{
                elementIcons[i] = FriendChar;
                // The friend keeps its world x and y but moves to the shifter's depth.
                Vector3 charPos = elementIcons[i].transform.position;
                charPos.z = shifter.position.z;
				elementIcons[i].transform.position = charPos;
				elementHex[i].transform.localPosition = shifter.localPosition;
				
                // The friend icon takes its ice overlay from a clone of the template's Ice child,
                // positioned and scaled as in the template and tinted white at half alpha.
                SpriteRenderer elementIceSprite = charIconTemplate.transform.FindChild("Ice").GetComponent<SpriteRenderer>();
                elementIce[i] = (SpriteRenderer)Instantiate(elementIceSprite);
                elementIce[i].transform.parent = elementIcons[i].transform;
                elementIce[i].transform.localPosition = elementIceSprite.transform.localPosition;
				elementIce[i].transform.localScale = elementIceSprite.transform.localScale;
				elementIce[i].color = new Color(1, 1, 1, .5f);
			}
		}

        // The first lunch item's main character decides the leader element and the leader skill
        // texts.
        eCharacterId mainCharId = lunchItems[0].Main.Id;
        CharacterProperties mainCharProperties = GameData.Instance.CharacterData.GetProperties(mainCharId);

        this.leaderElement = mainCharProperties.elementType;

        SkillData   skillData   = GameData.Instance.SkillData;
        Localization l10n       = GameData.Instance.Localization;
        eSkillId    leaderSkillId = mainCharProperties.leaderSkillId;
        SkillProperties leaderSkillProp =  skillData.GetProperties(leaderSkillId);

        // When the skill has no properties, both leader texts keep their previous content.
        if (leaderSkillProp != null)
        {
            this.leaderAbilityDescText.SetText(l10n.Get(leaderSkillProp.Desc), UITextIcon.eHintBubble.WHITE_BUBBLE);
            this.leaderAbilityNameText.SetText(l10n.Get(leaderSkillProp.Names[0]));
        }

        // Hides all transitions, then chains them: when the flag finishes transitioning in, the
        // ability description starts its own transition.
        UITransition.HideAllTransitions(this.transform);
        this.leaderFlagTransition.evOnTransitionIn = () =>
        {
            this.leaderAbilityDescTransition.SetState(UITransition.State.transitionIn);
        };
    }
	
	public override void OnShow()
	{
		StartCoroutine(PlayAnimation());
	}
	
	UICharacterIcon CreateCharIcon(eCharacterId charId, int skillLevel)
	{
		// A clone of the template with the same parent and local position, doubled in x and y, and
		// made active.
		UICharacterIcon charIcon = (UICharacterIcon)Instantiate(this.charIconTemplate);
		
		charIcon.transform.parent = charIconTemplate.transform.parent;
		charIcon.transform.localPosition = charIconTemplate.transform.localPosition;
		charIcon.transform.localScale = new Vector3(2, 2, 1);
		charIcon.Set(charId, skillLevel, false);
		charIcon.gameObject.SetActive(true);
		return charIcon;
	}
	
	List<CharacterProperties> GetRandomisedGachaList()
	{
		CharacterData characterData = GameData.Instance.CharacterData;
		
		List<eCharacterId> gachaList = GachaHelper.GetCombinedGachaList(Player.Instance.UserState.Dto, Player.Instance.UserState.Progression, characterData, GameData.Instance.ProgressionData);
		
		int[] ints;
		// Builds the properties list in the order given by the shuffled index array, so face
		// choices in GetElementFaces vary between runs.
		DrUtils.GetShuffledIndices(0, gachaList.Count, out ints);
		
		List<CharacterProperties> list = new List<CharacterProperties>();
		for(int i = 0; i < gachaList.Count; ++i)
		{
			eCharacterId  id			= gachaList[ints[i]];
			CharacterProperties prop	= characterData.GetProperties(id);
			list.Add(prop);
		}
		return list;
	}
	
	Sprite[] GetElementFaces(LunchBoxItem item, List<CharacterProperties> properties)
	{
		//need 2 faces that match element type
		//assume for now that 4 total faces is enough to complete the task
		CharacterData characterData = GameData.Instance.CharacterData;
		
		// Entries 0 and 1 are the item's main and sub faces. Entries 2 and 3 are the first two
		// gacha characters of the item's element, created at skill level 0. If fewer than two
		// match, the remaining entries stay null.
		Sprite[] sprites = new Sprite[4];
		
		sprites[0] = CreateSprite(characterData.GetProperties(item.Main.Id), item.Main.Dto.SkillLevel);
		sprites[1] = CreateSprite(characterData.GetProperties(item.Sub.Id), item.Sub.Dto.SkillLevel);
		
		for(int i = 0; i < properties.Count; ++i)
		{
			if(sprites[2] != null && sprites[3] != null)
				break;
			if(properties[i].elementType == item.Element)
			{
				if(sprites[2] == null)
				{
					sprites[2] = CreateSprite(properties[i], 0);
				}
				else if(sprites[3] == null)
				{
					sprites[3] = CreateSprite(properties[i], 0);
				}
			}
		}
		return sprites;
	}
	
	Sprite CreateSprite(CharacterProperties properties, int skillLevel)
	{
		// The face index depends on the skill id and skill level, and it picks the face image
		// under the character id's resource folder.
		int faceIndex = GameData.Instance.SkillData.GetFaceIndex(properties.skillId, skillLevel);
		string path = string.Format("Characters/{0}/Images/Face_{1}.png", properties.id, faceIndex);
		return ResourcesManager.Load<Sprite>(path);
	}
	
	IEnumerator PlayAnimation()
	{
		//slide friend in
		Vector3 targetPos = shifter.transform.position;
		// The friend slides in world space to one z unit below the shifter. After the slide it is
		// reparented so it moves with the shifter.
		targetPos.z--;
		yield return StartCoroutine(MoveTo(FriendChar.transform, FriendChar.transform.position, targetPos, .2f, false));
		FriendChar.transform.parent = shifter.transform;
		yield return StartCoroutine(ScaleTo(FriendChar.transform, FriendChar.transform.localScale, new Vector3(2,2,1), .3f));
		// Slots 0 to 4 each play their audio, wait for the icon pop, then move the shifter 150
		// units right. Shuffle faces are started without waiting for them.
		for(int i = 0; i < elementIcons.Length - 1; ++i)
		{
			if(playShuffleAnim[i])//anim icon face
				StartCoroutine(ShuffleAnim(elementIcons[i].sprite, i, .5f, .05f));
			AudioUtils.FireCustomEvent(blockSetAudioEvents[i]);
			yield return StartCoroutine(CharIconAnimation(elementIcons[i].transform, elementHex[i], .3f));
			yield return StartCoroutine(MoveTo(shifter, shifter.localPosition, shifter.localPosition + new Vector3(150,0,0), .2f));
			
		}
		
		// The last slot always shuffles, whatever its flag says, and does not move the shifter.
		StartCoroutine(ShuffleAnim(elementIcons[elementIcons.Length-1].sprite, elementIcons.Length-1, .3f, .05f));
		AudioUtils.FireCustomEvent(blockSetAudioEvents[elementIcons.Length - 1]);
		yield return StartCoroutine(CharIconAnimation(elementIcons[elementIcons.Length - 1].transform, elementHex[elementIcons.Length - 1], .3f));
		
		if(!skipToEnd)
			yield return new WaitForSeconds(.5f);
		
		skipToEnd = false;//can only skip after the last hit
		// Icons move by (-5, -5) while the ice overlays start a 0.5 s shake, and are moved back
		// after 0.1 s.
		Vector3 shiftOffset = new Vector3(-5, -5, 0);
		for(int i = 0; i < elementIcons.Length; ++i)
		{
			elementIcons[i].transform.localPosition = elementIcons[i].transform.localPosition + shiftOffset;
		}
		
		for(int i = 0; i < elementIce.Length; ++i)
		{
			
			elementIce[i].gameObject.SetActive(true);
			StartCoroutine(ShakeIcon(elementIce[i].transform, .5f));
		}
		if(!skipToEnd)
			yield return new WaitForSeconds(.1f);
		
		for(int i = 0; i < elementIcons.Length; ++i)
		{
			elementIcons[i].transform.localPosition = elementIcons[i].transform.localPosition - shiftOffset;
		}

        // Icons are in place, now do the leader's
        Vector3 leader_ele_icon_pos = this.elementIcons[(int)this.leaderElement].transform.position;
        leader_ele_icon_pos.z -= 5;
        this.leaderFlagTransition.transform.position = leader_ele_icon_pos;
        this.leaderAbilityDescTransition.transform.position = leader_ele_icon_pos;
        this.leaderFlagTransition.SetState(UITransition.State.transitionIn);
	
		AudioUtils.FireCustomEvent("PrestageBlocksTail");

        // Waits until both transitions report done. A skip forces both to done at full value and
        // leaves the loop.
        while (this.leaderFlagTransition.curState         != UITransition.State.done ||
               this.leaderAbilityDescTransition.curState != UITransition.State.done)
        {
            if (!this.skipToEnd)
            {
                yield return null;
            }
            else
            {
                //skip all (pls refer to SkipToEnd() )
                this.leaderFlagTransition.SetState(UITransition.State.done);
				this.leaderFlagTransition.SetCurrentValue(1);
                this.leaderAbilityDescTransition.SetState(UITransition.State.done);
				this.leaderAbilityDescTransition.SetCurrentValue(1);
                break;
            }
        }
        

        // Reset the leader's icon root GameObject, bcos next time we'll be animating icons again
		this.leaderFlagTransition.transform.parent = this.elementIcons[(int)this.leaderElement].transform;
		float localScalerInitial = this.transform.localScale.x;
		this.leaderFlagTransition.transform.SetLossyScale (Vector3.one * localScalerInitial);
        this.leaderAbilityDescTransition.transform.parent = this.elementIcons[(int)this.leaderElement].transform;
        
		if(!skipToEnd)
			yield return StartCoroutine(WaitTime(5));

        yield return null;

		for(int i = 0; i < elementIcons.Length; ++i)
		{
			// Parenting each hex and ice to its icon lets the single scale-to-zero on the icon
			// shrink all three.
			elementHex[i].transform.parent = elementIcons[i].transform;
			elementIce[i].transform.parent = elementIcons[i].transform;
			StartCoroutine(ScaleTo(elementIcons[i].transform, elementIcons[i].transform.localScale, Vector3.zero, .5f));
		}
        
		if(!skipToEnd)
			yield return new WaitForSeconds(1);
		GuiManager.Instance.CloseUIPanel();
	}

	/// <summary>
	/// Lerps over duration in local or world space. Time is added after each frame, so the first
	/// frame sits at the start. On skip the loop stops and the object snaps to the target.
	/// </summary>
	IEnumerator MoveTo(Transform obj, Vector3 from, Vector3 to, float duration, bool isLocal = true)
	{
		float time = 0;
		
		while(time < duration && !skipToEnd)
		{
			if(isLocal)
				obj.localPosition = Vector3.Lerp(from, to, time/duration);
			else
				obj.position = Vector3.Lerp(from, to, time/duration);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}
		if(isLocal)
			obj.localPosition = to;
		else
			obj.position = to;
	}
	
	IEnumerator ScaleTo(Transform obj, Vector3 from, Vector3 to, float duration)
	{
		float time = 0;
		
		while(time < duration && !skipToEnd)
		{
			obj.localScale = Vector3.Lerp(from, to, time/duration);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}
		obj.localScale = to;
	}
	
	/// <summary>
	/// Does not check skipToEnd. Time advances by interval, not by frame time, so 0.5 s at 0.05
	/// gives ten face changes, after which face 0 (the main's face) is shown.
	/// </summary>
	IEnumerator ShuffleAnim(SpriteRenderer sr, int elementId, float duration, float interval = .05f)
	{
		float time = 0;
		int faceId = 0;
		while(time < duration)
		{
			faceId++;
			faceId = faceId % faces[elementId].Length;
			sr.sprite = faces[elementId][faceId];
			yield return new WaitForSeconds(interval);
			time += interval;
		}
		sr.sprite = faces[elementId][0];	
	}
	
	IEnumerator CharIconAnimation(Transform icon, Transform hex, float duration)
	{
		// The scale path goes from s to 2s, 3s and back to s. During the same time the hex scale
		// slerps from its start (5000) down to 300.
		Spline.Path path = new Spline.Path();
		path.path = new Vector3[4];
		path.path[0] = path.path[path.path.Length - 1] = icon.localScale;
		path.path[1] = path.path[0] * 2;
		path.path[2] = path.path[0] * 3;
		
		Vector3 hexStartScale = hex.localScale;
		Vector3 hexEndScale = new Vector3(300, 300, 1);
		
		// Icon at z -2 and hex at z -1.
		Vector3 pos = icon.localPosition;
		pos.z = -2;
		icon.localPosition = pos;
		pos.z = -1;
		hex.localPosition = pos;
		
		float time = 0;
		
		while(time < duration && !skipToEnd)
		{
			float mid = time / duration;
			icon.localScale = Spline.Interp(path, mid, EasingType.Linear, true, true);
			
			hex.localScale = Vector3.Slerp(hexStartScale, hexEndScale, mid);
			
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}
		// Both end at the final state, also when skipped.
		icon.localScale = path.path[0];
		hex.localScale = hexEndScale;
	}
	
	IEnumerator ShakeIcon(Transform icon, float duration)
	{
		// Each frame moves the icon to a random offset within ±2 of its start. The loop ends at
		// whatever offset the last frame chose.
		Vector3 anchor = icon.localPosition;
		float time = 0;
		float range = 2;
		while(time < duration && !skipToEnd)
		{
			Vector3 offset = new Vector3(UnityEngine.Random.Range(-range, range), UnityEngine.Random.Range(-range, range), 0);
			
			icon.localPosition = anchor + offset;
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}
	}
	
	/// <summary>
	/// Counts down using frame time and returns early once skipToEnd is set.
	/// </summary>
	IEnumerator WaitTime(float duration)
	{
		while(!skipToEnd && duration > 0)
		{
			yield return new WaitForEndOfFrame();
			duration -= Time.deltaTime;
		}
	}
	
	void SkipToEnd(UIButton src)
	{
		skipToEnd = true;
	}
}
