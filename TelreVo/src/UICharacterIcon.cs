/*
 * Shows a character's face in a UI icon, along with optional name and level labels, a grade badge,
 * a random jitter, and a particle effect for visual rank 4. Every Set and SetEnemy overload looks
 * up a skill id (regular or enemy) where needed and ends in the full Set. That Set stores the id
 * and levels, loads the face image chosen by skill rank and face index, and hands the rank to
 * SetRank4Vfx. SetRank4Vfx first releases the current effect, then spawns or reuses one and
 * records each child's starting alpha for SetRank4VfxAlpha. Start caches the sprite's rest
 * position, which the wobble offsets each frame.
 */
using UnityEngine;
using TelreVo.Game.Shared;

public class UICharacterIcon : UIClippingSpriteWrapper {
	#region - Constants -

	const float WobbleMagnitude = 5.0f;
	#endregion	
	
	#region - Variables -
	public UITextMeshShadow youText;
	public UITextMeshShadow nameText;
	public UITextMeshShadow levelText;
	public UITextMeshShadow count;
	public GameObject bubble;
	public ex3DSprite gradeIcon;
	public exTextureInfo[] gradeTextureArray;
	public exAtlas atlasHud;
	/// <summary>
	/// Rest position captured in Start; each wobble frame adds a fresh offset to it, so offsets
	/// never accumulate.
	/// </summary>
	Vector3 localPositionCached;	
	/// <summary>
	/// One entry per direct child of Rank4Vfx: the child's start alpha, or -1 when it has no
	/// ParticleSystem. Rebuilt on every spawn.
	/// </summary>
	float[] rank4fxAlphas;
	/// <summary>
	/// True: the effect comes from ObjectPool and goes back on release. False: one instance is kept
	/// under this object and only deactivated.
	/// </summary>
	public bool UsePoolForRank4Vfx = false;

	public eCharacterId characterId { get; set; }
	public eCharacterTypeId characterType { get; set; }
	public int level { get; set; }
	public int skillLevel { get; set; }
	public bool wobble {get;set;}
	public GameObject Rank4Vfx { get; private set; }	
	#endregion

	#region - UI Callbacks -
	private void Start()
	{
		this.localPositionCached = sprite.transform.localPosition;
		this.wobble = false;
	}

	void OnDestroy()
	{
		// Releasing here returns a pooled effect to the pool before this icon goes away.
		RelaseRank4Vfx();
	}
	#endregion


	#region - Setters -
	public void Set(string charId, int skillLevel)
	{
		// Enum.Parse throws if the string names no eCharacterId member.
		var id = (eCharacterId)System.Enum.Parse(typeof(eCharacterId), charId);
		Set (id, skillLevel);
	}

	/// <summary>
	/// Uses the character's regular skill and level 0, so the level label ends up hidden.
	/// </summary>
	public void Set(eCharacterId id, int skillLevel, bool useMiniFace = false)
	{
		var gameData = GameData.Instance;
		var characterData = gameData.CharacterData;

		var skillId = characterData.GetProperties(id).skillId;
		Set(id, 0, skillId, skillLevel, UICharacterIconSetOptions.None, false, useMiniFace);
	}

	/// <summary>
	/// Same as Set, but with the character's enemySkillId.
	/// </summary>
	public void SetEnemy(eCharacterId id, int skillLevel, bool useMiniFace = false)
	{
		var gameData = GameData.Instance;
		var characterData = gameData.CharacterData;

		var skillId = characterData.GetProperties(id).enemySkillId;
		Set(id, 0, skillId, skillLevel, UICharacterIconSetOptions.None, false, useMiniFace);
	}

	/// <summary>
	/// Hides the name, level and count labels first; the full Set still writes the name text
	/// afterwards.
	/// </summary>
	public void Set(eCharacterId id, eSkillId skillId, int skillLevel, bool useMiniFace = false)
	{
		if(nameText != null)
			nameText.SetActive(false);
		if(levelText != null)
			levelText.SetActive(false);
		if(count != null)
			count.SetActive(false);

		Set(id, 0, skillId, skillLevel, UICharacterIconSetOptions.None, false, useMiniFace);
	}

	public void Set(eCharacterId id, int lv, int skillLevel, UICharacterIconSetOptions options = UICharacterIconSetOptions.None, bool isBoss = false, bool useMiniFace = false, bool need_rank4_vfx = true)
	{
		var gameData = GameData.Instance;
		var characterData = gameData.CharacterData;

		var skillId = characterData.GetProperties(id).skillId;
		Set (id, lv, skillId, skillLevel, options, isBoss, useMiniFace, need_rank4_vfx);
	}
	

	public void SetEnemy(eCharacterId id, int lv, int skillLevel, UICharacterIconSetOptions options = UICharacterIconSetOptions.None, bool isBoss = false, bool useMiniFace = false, bool need_rank4_vfx = true)
	{
		var gameData = GameData.Instance;
		var characterData = gameData.CharacterData;

		var skillId = characterData.GetProperties(id).enemySkillId;
		Set (id, lv, skillId, skillLevel, options, isBoss, useMiniFace, need_rank4_vfx);
	}

	/// <summary>
	/// The stored skillLevel keeps the caller's value, while lookups use at least 1. For example, 0
	/// is stored as 0 but the name, rank and face are read for level 1.
	/// </summary>
	public void Set(eCharacterId id, int lv, eSkillId skillId, int skillLevel, UICharacterIconSetOptions options = UICharacterIconSetOptions.None, bool isBoss = false, bool useMiniFace = false, bool need_rank4_vfx = true)
	{
		this.characterId = id;
		this.level = lv;
		this.skillLevel = skillLevel;

		if(skillLevel == 0)
			skillLevel = 1;

		if(nameText != null)
		{
			nameText.SetText(GameData.Instance.Localization.Get(this.characterId, skillLevel));
		}

		if (null != sprite)
		{
			// The NULL id clears the face and does not call SetRank4Vfx.
			if (eCharacterId.NULL == this.characterId)
			{
				sprite.sprite = null;
			}
			else
			{
				var visualRank = GameData.Instance.SkillData.GetVisualRank(skillId, skillLevel);
				var faceIndex = GameData.Instance.SkillData.GetFaceIndex(skillId, skillLevel);

				// Mini face wins over boss when both flags are set. {0} is the enum name and {1}
				// the face index.
				var path = (useMiniFace)? "Characters/{0}/Images/Face_Mini_{1}.png" :
										  ((isBoss)? "Characters/{0}/Images/Face_Boss_{1}.png" : "Characters/{0}/Images/Face_{1}.png");
				var literal = string.Format(path, id, faceIndex);

				var iconSprite = ResourcesManager.Load<Sprite>(literal);
				sprite.sprite = iconSprite;

				// 이미지가 바뀌고 Rank4 이펙트를 요청함
				SetRank4Vfx(visualRank, need_rank4_vfx);
			}
		}

		if(levelText != null)
		{
			// Level 0 hides the label. PlainLvl with StaticLvl writes the bare number; PlainLvl
			// alone uses the numeric SetText overload; otherwise the text is prefixed, e.g. 12
			// becomes "Lv 12".
			if(level == 0) 
				levelText.SetActive(false);
			else
			{
				if((options & UICharacterIconSetOptions.PlainLvl) == UICharacterIconSetOptions.PlainLvl)	
				{
					if((options & UICharacterIconSetOptions.StaticLvl) == UICharacterIconSetOptions.StaticLvl)	
						levelText.SetText(level.ToString());
					else
						levelText.SetText(level, 1.0f, false);
				}
				else	
					levelText.SetText("Lv " + level);	
			}
		}
	}
	
	/// <summary>
	/// Index order matches grade order: grade 1 maps to index 0 (Rank_C), and grade 5 maps to index
	/// 4 (Rank_SS). Used only when no array was assigned.
	/// </summary>
	private exTextureInfo[] GetGradeTextureArray(exAtlas atlasHud)
	{
		var ranks = new string[] {"C","B","A","S","SS"};
		var textures = new exTextureInfo[ranks.Length];
		for(var i = 0; i < ranks.Length; i++)
		{
			var name = "Rank_" + ranks[i];
			textures[i] = atlasHud.GetTextureInfoByName(name);
		}
		return textures;
	}
	
	/// <summary>
	/// The face is updated first, even if gradeIcon is null. The grade comes from
	/// powerGrades[visualRank - 1]: visual rank 2 reads powerGrades[1], and a grade of 3 shows
	/// texture index 2. Grades outside 1..array length hide the badge.
	/// </summary>
	public void SetWithGrade(eCharacterId charId, int skillLevel )
	{
		this.Set(charId, skillLevel);
		
		if(this.gradeIcon == null)
			return;
		
		var d = GameData.Instance.CharacterData.GetProperties(charId);	
		var visualRank = GameData.Instance.SkillData.GetVisualRank(d.skillId, skillLevel);
		var grade = d.powerGrades[visualRank - 1];
		
		if(this.gradeTextureArray == null || this.gradeTextureArray.Length == 0)
			this.gradeTextureArray = GetGradeTextureArray(this.atlasHud);
		
		var index = grade - 1;
		if(index < 0 || index >= this.gradeTextureArray.Length)
		{
			this.gradeIcon.gameObject.SetActive(false);
			return;
		}
		this.gradeIcon.gameObject.SetActive(true);		
		this.gradeIcon.textureInfo = this.gradeTextureArray[index];
	}

	/// <summary>
	/// Same grade lookup as SetWithGrade, but the caller supplies the visual rank and the face is
	/// left unchanged.
	/// </summary>
	public void SetGrade(eCharacterId charId, int visualRank)
	{
		if(this.gradeIcon == null)
			return;
		
		var d = GameData.Instance.CharacterData.GetProperties(charId);	
		int grade = d.powerGrades[visualRank - 1];
	
		if(this.gradeTextureArray == null || this.gradeTextureArray.Length == 0)
			this.gradeTextureArray = GetGradeTextureArray(this.atlasHud);
		
		var index = grade - 1;
		if(index < 0 || index >= this.gradeTextureArray.Length)
		{
			this.gradeIcon.gameObject.SetActive(false);
			return;
		}
		this.gradeIcon.gameObject.SetActive(true);
		this.gradeIcon.textureInfo = this.gradeTextureArray[index];
	}

	/// <summary>
	/// Passes the current face to ResourcesManager.Unload; the sprite field still refers to it.
	/// </summary>
	public void Unload()
	{
	    ResourcesManager.Unload(sprite.sprite);
	}

	/// <summary>
	/// For ranks outside 1..4, only the id is stored.
	/// </summary>
	public void SetVisualRank(eCharacterId id, int rank, bool needs_rank4_vfx = true)
	{
		this.characterId = id;

		if( rank <= 0 || rank > 4 )  return;	// 1-based

		if (null != sprite)
		{
			// 이미지가 바뀌고 Rank4 이펙트를 요청함
			SetRank4Vfx(rank, needs_rank4_vfx);

			// The effect was already requested with the unclamped rank, so rank 4 gets the effect
			// while reusing the rank 3 face image.
			if (4 == rank)  rank = 3;

			string path = "Characters/{0}/Images/Face_{1}.png";
			var literal = string.Format(path, id, rank);
			
			var iconSprite = ResourcesManager.Load<Sprite>(literal);
			sprite.sprite = iconSprite;
		}
	}
	#endregion
	
	
	#region - Wobbler -
	void Update() => UpdateWobble();
	/// <summary>
	/// While wobble is on, the sprite moves every frame to its rest position plus a random offset
	/// of up to 5 units on each axis.
	/// </summary>
	void UpdateWobble()
    {
		if(!this.wobble)
			return;

		sprite.transform.localPosition = this.localPositionCached + 
			(Vector3.left * Random.Range(-WobbleMagnitude, WobbleMagnitude)  + 
		  	Vector3.up * Random.Range(-WobbleMagnitude, WobbleMagnitude));
    }
	#endregion
	
		
	#region - Clipping -
	/// <summary>
	/// Each SpriteRenderer in the effect whose own object and descendants lack a wrapper gets one,
	/// so the clipper can swap its material. The whole effect is then registered. Nothing happens
	/// when no effect exists.
	/// </summary>
	public void AddRank4VfxClipping(exClipping clipper)
	{		
		if (null == Rank4Vfx) {  return;  }

		var spriteRenderers = Rank4Vfx.GetComponentsInChildren<SpriteRenderer>(true);
		for (int i = 0; i < spriteRenderers.Length; ++i) {
			if (spriteRenderers[i].GetComponentsInChildren<UIClippingSpriteWrapper>(true).Length <= 0) {
				spriteRenderers[i].gameObject.AddComponent<UIClippingSpriteWrapper>().sprite = spriteRenderers[i];		
			}
		}

		clipper.Add (Rank4Vfx);
	}
	
	/// <summary>
	/// Each wrapper gets OnRemoveClipping(false), so it puts its previous material back.
	/// </summary>
	public void RemoveRank4VfxClipping()
	{
		var clippings = Rank4Vfx.GetComponentsInChildren<UIClippingSpriteWrapper>(true);
		foreach (var clipping in clippings) {
			if (null != clipping) {  clipping.OnRemoveClipping(false);  }
		}
	}


	/// <summary>
	/// Pooled: unclip, restore the recorded alphas (a factor of 1 gives the stored values), return
	/// to the pool and drop the reference. Not pooled: keep the reference but deactivate it, so
	/// SetRank4Vfx can reuse it.
	/// </summary>
	public void RelaseRank4Vfx()
	{
		if (null != Rank4Vfx)
		{
			if( UsePoolForRank4Vfx )
			{
				//- vfx는 폴을 사용해 재사용한다.
				this.RemoveRank4VfxClipping();
				this.SetRank4VfxAlpha(1f);
				
				ObjectPool.Instance.ReleaseObject( Rank4Vfx );
				Rank4Vfx = null;
			}
			else if (null != Rank4Vfx.gameObject)
			{
				SetRank4VfxAlpha(1f);
				Rank4Vfx.gameObject.SetActive (false);
			}
		}
	}

	void SetRank4Vfx(int rank, bool need_rank4_vfx)
	{
		RelaseRank4Vfx();

		if( !need_rank4_vfx )  
			return;
		
		if (4 == rank) {
			CharacterData characterData = GameData.Instance.CharacterData;
			eElementTypeId elementType = characterData.GetProperties(characterId).elementType;

			// An element type not listed below leaves the name empty.
			string name = string.Empty;
			switch (elementType) {
			case eElementTypeId.ETY_DARK:
				name = "dark";
				break;
			case eElementTypeId.ETY_FIRE:
				name = "fire";
				break;
			case eElementTypeId.ETY_LIGHT:
				name = "light";
				break;
			case eElementTypeId.ETY_TREE:
				name = "tree";
				break;
			case eElementTypeId.ETY_WATER:
				name = "water";
				break;
			}
				
			if( UsePoolForRank4Vfx)
			{
				// vfx_rank4_fire01
				this.Rank4Vfx  = ObjectPool.Instance.SpawnObject(Resources.Load<GameObject>("UI/World/vfx_rank4_" + name + "01"), this.sprite.transform.position, this.sprite.transform, null );
				// A reused pool object may still carry wrappers from earlier use; this resets
				// their clipping.
				this.RemoveRank4VfxClipping();
			}
			else
			{
				// A kept instance is reused only if its name contains the element. For example, a
				// fire instance is reused for fire but destroyed and replaced for water.
				if (null != Rank4Vfx && !Rank4Vfx.name.Contains(name)) {
					Destroy(Rank4Vfx.gameObject);
					Rank4Vfx = null;
				}
	
				if (null == Rank4Vfx) {
					Rank4Vfx = Instantiate(Resources.Load<GameObject>("UI/World/vfx_rank4_" + name + "01")) as GameObject;
				}
				
				Rank4Vfx.transform.parent = this.transform;
				Rank4Vfx.transform.position = sprite.transform.position;
				
				Rank4Vfx.gameObject.SetActive(true);
			}
				
			
			// Scaler
			ParticleScaler scaler = Rank4Vfx.GetComponent<ParticleScaler>();
			// The scaler follows the face sprite's transform.
			if (null != scaler) {
				scaler.refTransform = sprite.transform;
			}
	
			// Resets the local scale and position after parenting, and puts the effect on the
			// sprite's layer.
			Rank4Vfx.transform.localScale = Vector3.one;
			Rank4Vfx.transform.localPosition = Vector3.zero;
			GameUtils.ChangeLayer(Rank4Vfx, LayerMask.LayerToName(sprite.gameObject.layer));
			
			// These alphas are the baseline that SetRank4VfxAlpha scales.
			this.rank4fxAlphas = new float[this.Rank4Vfx.transform.childCount];
			
			for(int i = 0; i < this.rank4fxAlphas.Length; i++)
			{
				var ps = this.Rank4Vfx.transform.GetChild(i).GetComponent<ParticleSystem>();
				
				if(ps == null)
				{
					this.rank4fxAlphas[i] = -1.0f;
					continue;
				}
				//- alpha 값 저장		
				this.rank4fxAlphas[i] = ps.startColor.a;
			}
		}	
	}
	
	
	/// <summary>
	/// Scales from the recorded alphas rather than the current ones, so repeated calls don't
	/// compound. For example, a recorded 0.8 at alpha 0.5 gives 0.4, and alpha 1 restores 0.8.
	/// </summary>
	public void SetRank4VfxAlpha(float alpha)
	{		
		if (null == Rank4Vfx) 
		{
			return;
		}
		
		for(int i = 0; i < this.rank4fxAlphas.Length; i++)
		{
			var ps = Rank4Vfx.transform.GetChild(i).GetComponent<ParticleSystem>();			
			if(ps == null) 
				continue;
			
			var color = ps.startColor;
			color.a = this.rank4fxAlphas[i] * alpha;
			ps.startColor = color;
		}

	}
	#endregion	
}
