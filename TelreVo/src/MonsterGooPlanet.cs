/*
 * Drives one planet button on the multiplayer stage map. It tints its sprites, its monster icon
 * and a paired blur planet according to where the planet sits in the scroll and how far a zoom has
 * run. It also shows a lock that can fly to or from a passcode widget, and handles the stage's
 * coin reward. Awake caches the transform and main sprite, then Start builds the reward bubble and
 * drop-in from prefabs. SetVisual and OnClickShowStartStage read the player's progression for this
 * StageId to decide what to show, and whether a tap opens the stage or collects the reward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game;
using TelreVo.Game.ServiceModel;
using TelreVo.Net;

/// <summary>
/// Goo Planet process.
/// </summary>
public class MonsterGooPlanet : UIMultiplayerStageButton
{
	/// <summary>
	/// Second planet of the same type that carries the blurred tints; SetBlur and SetVisual write
	/// to it, and showGoo copies visibility and alpha to it.
	/// </summary>
	public MonsterGooPlanet 	planetBlur;
	public Color 				color;
	/// <summary>
	/// Tint targets for SetColor; Awake gives each of them the inspector color.
	/// </summary>
	public SpriteRenderer[]   	sprites;
    public ex3DSprite lockSprite;

	private SpriteRenderer      mainSprite;
    private Transform           cacheTransform;
    public GameObject           rewardBubbleAnchor;
    public GameObject           rewardBubblePrefab;
    private GameObject          rewardBubbleObject;
    public GameObject           rewardDropInAnchor;
    public StageButtonDropIn    rewardDropInPrefab;
    private StageButtonDropIn   rewardDropInObject;

    /// <summary>
    /// Mid grey with zero alpha, so lerping toward it fades and greys at once; halfway from white
    /// gives (0.75, 0.75, 0.75, 0.5).
    /// </summary>
    private static Color        clearColor = new Color(0.5f, 0.5f, 0.5f, 0f);
	private static Color        normalColor = Color.white;

    public UIButton uibtnArrow;

    /// <summary>
    /// Reads and writes the transform cached in Awake, so it only works after Awake has run.
    /// </summary>
    public Vector3 position {

        get {
            return cacheTransform.position;
        }

        set {
            cacheTransform.position = value;
        }
    }

    public Vector3 localScale {

        get {
            return cacheTransform.localScale;
        }

        set {
            cacheTransform.localScale = value;
        }
    }

    /// <summary>
    /// Checked first in OnClickShowStartStage; while false, every tap does nothing.
    /// </summary>
    [HideInInspector]
    public bool enableInput;

	/// <summary>
	/// Caches the main sprite and transform used by SetMainColor and the position and localScale
	/// properties, and hooks the arrow button to the same handler as a tap on the planet.
	/// </summary>
	public override void Awake()
	{
		mainSprite = GetComponent<SpriteRenderer>();
		enableInput = true;
        cacheTransform = transform;
		// Set Awake color for Effect
		foreach( SpriteRenderer sprite in sprites)
		{
			sprite.color = color;
		}

        if (uibtnArrow != null)
            uibtnArrow.AddUniqueEventHandler(OnClickShowStartStage);
    }

	public override void Start()
	{
		base.Start();
		initCoinCollectedReward();
	}

	/// <summary>
	/// Instantiates each reward prefab that is set and parents it under its anchor at zero local
	/// position and unit scale, so an anchor must be assigned whenever its prefab is. It hides the
	/// drop-in's shadow and stops its tap loop, then hides the bubble.
	/// </summary>
	private void initCoinCollectedReward() 
	{
		if (rewardBubblePrefab != null) {
			rewardBubbleObject = Instantiate(rewardBubblePrefab) as GameObject;
			rewardBubbleObject.transform.parent = rewardBubbleAnchor.transform;
            rewardBubbleObject.transform.localPosition = Vector3.zero;
            rewardBubbleObject.transform.localScale = Vector3.one;
		}

		if (rewardDropInPrefab != null) {
			rewardDropInObject = Instantiate(rewardDropInPrefab) as StageButtonDropIn;
			rewardDropInObject.transform.parent = rewardDropInAnchor.transform;
			rewardDropInObject.transform.localPosition = Vector3.zero;
			rewardDropInObject.transform.localScale = Vector3.one;
			rewardDropInObject.shadow.gameObject.SetActive(false);
			rewardDropInObject.PlayTapLoopFx(false);
        }

		showCoinCollectedReward(false);
	}

	/// <summary>
	/// Makes this planet and its blur fully visible (white) or hidden (clearColor, alpha 0), and
	/// stores the resulting alpha, 1 or 0, on both.
	/// </summary>
	public void showGoo(bool bShow)
    {
        SpriteRenderer sprite = gameObject.GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            if (!bShow)
                sprite.color = clearColor;
            else
                sprite.color = normalColor;
        }

        if (planetBlur != null)
        {
            sprite = planetBlur.gameObject.GetComponent<SpriteRenderer>();
            if (sprite != null)
            {
                if (!bShow)
                    sprite.color = clearColor;
                else
                    sprite.color = normalColor;
            }
        }
		mainGooAlpha = bShow ? normalColor.a : clearColor.a;
		if( planetBlur != null )
			planetBlur.mainGooAlpha = mainGooAlpha;
    }

	/// <summary>
	/// Only the bubble's active state follows bShow; the drop-in is not hidden here, and showing
	/// only calls PlayTapLoopFx(false) on it.
	/// </summary>
	public void showCoinCollectedReward(bool bShow)
	{
		if (rewardBubbleObject != null) {
			rewardBubbleObject.SetActive(bShow);
		}
		if (rewardDropInObject != null && bShow) {
			rewardDropInObject.PlayTapLoopFx(false);
		}
	}

    private float mainGooAlpha;

	/// <summary>
	/// On the main planet a tap is ignored while the stage is locked. While the reward is
	/// uncollected, the tap collects it instead of opening the stage. Other locations go straight
	/// to the base handler once input is enabled.
	/// </summary>
	public override void OnClickShowStartStage (UIButton src)
	{
        if (!enableInput)
            return;

        if (planetLocation == ePlanetLocation.LOC_MAIN)
        {
            if( IsUnlocked() == false )
            	return;

			if( IsCollectedCoinReward() == false )
			{
				CollectBubbleAndTapEffect();
				return;
			}
		}
		base.OnClickShowStartStage(src);
    }

    /// <summary>
    /// Cross-fades between this planet and its blur for progress t from 0 to 1. Going forward, the
    /// blur goes from clearColor to grey while this planet goes from white to clearColor. In
    /// reverse, the blur goes from white to clearColor while this planet goes from clearColor to
    /// white. Does nothing without a blur planet.
    /// </summary>
    public void SetBlur(float t, bool reverse = false)
    {
        if (!planetBlur)
            return;

        if (reverse)
        {
            planetBlur.SetColor(Color.Lerp(Color.white, clearColor, t));
            SetColor(Color.Lerp(clearColor, Color.white, t));
        }
        else
        {
            planetBlur.SetColor(Color.Lerp(clearColor, Color.grey, t));
            SetColor(Color.Lerp(Color.white, clearColor, t));
        }
    }

    /// <summary>
    /// Tints the monster icon, the sprites and the blur for a zoom at progress t, chosen by
    /// planetLocation. In the branches that check it, an unlocked stage with no pending coin reward
    /// also hides the main sprite, and on LOC_MAIN, LOC_PREV and LOC_PREV2 the blur's main sprite
    /// too. The reward drop-in is shown only on an unlocked main planet. planetBlur and the drop-in
    /// must exist here.
    /// </summary>
    public void SetVisual(bool zoomIn, float t)
    {
        switch (planetLocation)
        {
            // The far-next planet only fades in from transparent to grey while zooming in; zooming
            // out leaves its tints as they were.
            case ePlanetLocation.LOC_NEXT2:
                if (zoomIn)
                {
                    SetMonsterColor(Color.Lerp(Color.clear, Color.grey, t));
                    SetColor(Color.Lerp(Color.clear, Color.grey , t));
                    planetBlur.SetColor(Color.clear);
					if( IsUnlocked() && HasCoinReward() == false )
					{
						SetMainColor(Color.clear);
					}
                }
                rewardDropInObject.gameObject.SetActive(false);
                break;
            case ePlanetLocation.LOC_NEXT:
                if (zoomIn)
                {
                    SetMonsterColor(Color.Lerp(Color.grey, Color.white, t));
                    SetColor(Color.Lerp(Color.grey, Color.white, t));
                    planetBlur.SetColor(Color.clear);
					if( IsUnlocked() && HasCoinReward() == false )
					{
						SetMainColor(Color.clear);
					}
				}
                else
                {
                    SetMonsterColor(Color.Lerp(Color.grey, Color.clear, t));
                    SetColor(Color.Lerp(Color.grey, Color.clear, t));
                    planetBlur.SetColor(Color.clear);
					if( IsUnlocked() && HasCoinReward() == false )
					{
						SetMainColor(Color.clear);
					}
				}
                rewardDropInObject.gameObject.SetActive(false);
                break;
            // Zooming in fades the main planet toward clearColor and brings the blur up to grey;
            // zooming out only dims the planet to grey and clears the blur.
            case ePlanetLocation.LOC_MAIN:
                if (zoomIn)
                {
                    SetMonsterColor(Color.Lerp(Color.white, clearColor, t));
                    SetColor(Color.Lerp(Color.white, clearColor, t));
                    planetBlur.SetColor(Color.Lerp(clearColor, Color.grey, t));

					if( IsUnlocked() && HasCoinReward() == false )
					{
						SetMainColor(Color.clear);
						planetBlur.SetMainColor(Color.clear);
					}
                }
                else
                {
                    SetMonsterColor(Color.Lerp(Color.white, Color.grey, t));
                    SetColor(Color.Lerp(Color.white, Color.grey, t));
                    planetBlur.SetColor(Color.clear);

					if( IsUnlocked() && HasCoinReward() == false )
					{
						SetMainColor(Color.clear);
						planetBlur.SetMainColor(Color.clear);
					}
                }
				if( IsUnlocked() )
				{
					rewardDropInObject.gameObject.SetActive(true);
				}
				else
				{
					rewardDropInObject.gameObject.SetActive(false);
				}
                break;
            case ePlanetLocation.LOC_PREV:
                if (zoomIn)
                {
                    SetMonsterColor(Color.Lerp(clearColor, Color.clear, t));
                    SetColor(Color.Lerp(clearColor, Color.clear , t));
                    planetBlur.SetColor(Color.grey);

					if( IsUnlocked() && HasCoinReward() == false )
					{
						SetMainColor(Color.clear);
						planetBlur.SetMainColor(Color.clear);
					}
                }
                else
                {
                    SetMonsterColor(Color.Lerp(clearColor, Color.white, t));
                    SetColor(Color.Lerp(clearColor, Color.white, t));
                    planetBlur.SetColor(Color.Lerp(Color.grey, clearColor, t));

					if( IsUnlocked() && HasCoinReward() == false )
					{
						SetMainColor(Color.clear);
						planetBlur.SetMainColor(Color.clear);
					}
                }
                rewardDropInObject.gameObject.SetActive(false);
                break;
            // Zooming in clears the far-previous planet at once, ignoring t.
            case ePlanetLocation.LOC_PREV2:
                if (zoomIn)
                {
                    SetMonsterColor(Color.clear);
                    SetColor(Color.clear);
                    planetBlur.SetColor(Color.clear);
                }
                else
                {
                    SetMonsterColor(Color.Lerp(Color.clear, Color.grey, t));
                    SetColor(Color.Lerp(Color.clear, Color.grey, t));
                    planetBlur.SetColor(Color.Lerp(Color.clear, clearColor, t));

					if( IsUnlocked() && HasCoinReward() == false )
					{
						SetMainColor(Color.clear);
						planetBlur.SetMainColor(Color.clear);
					}
                }
                rewardDropInObject.gameObject.SetActive(false);
                break;
        } 
    }

	public void SetMainColor( Color c )
	{
		mainSprite.color = c;
	}

    public void SetMonsterColor(Color c)
    {
        monsterIcon.color = c;
    }

    public void SetColor(Color c)
    {
        for(int i = 0; i < sprites.Length; ++i)
        {
            SpriteRenderer sprite = sprites[i];
            sprite.color = c;
        }
    }

    /// <summary>
    /// Without animation, this just shows or hides the lock. With animation, a pooled copy of the
    /// lock flies along a curve: from the passcode widget to the lock when enabling, the other way
    /// when disabling. The real lock stays hidden until MoveToTarget ends, and passcodeTransform is
    /// required in this case.
    /// </summary>
    public void ToggleLockSprite(bool isEnable, bool isAnimate = false, Transform passcodeTransform = null)
    {
        if (lockSprite != null)
        {
            if(isAnimate)
            {
                Vector3 from = Vector3.zero;
                Vector3 to = Vector3.zero;

                if(isEnable)
                {
                    // The passcode widget lives in GUI space, so its position is converted to
                    // world space before it becomes an end of the flight.
                    from = World.Instance.GuiToWorldTranform(passcodeTransform.position);
                    to = lockSprite.gameObject.transform.position;
                }
                else
                {
                    from = lockSprite.gameObject.transform.position;
                    to = World.Instance.GuiToWorldTranform(passcodeTransform.position);
                }

                // Both ends share z = -1, so the flying copy stays at one depth for the whole
                // flight.
                from.z = -1;
                to.z = -1;

                GameObject clone = ObjectPool.Instance.SpawnObject(lockSprite.gameObject, from, this.transform, null);

                clone.transform.localScale = Vector3.one;

                lockSprite.gameObject.SetActive(false);

                StartCoroutine( MoveToTarget(clone, from, to, 0.1f, isEnable) );
            }
            else
            {
                lockSprite.gameObject.SetActive(isEnable);
            }
        }
    }

    /// <summary>
    /// Moves the clone along a three-point spline for duration seconds. It then snaps the clone to
    /// the target, deactivates it and sets the real lock's visibility.
    /// </summary>
    private IEnumerator MoveToTarget(GameObject clone, Vector3 from, Vector3 target, float duration, bool isEnable)
    {
        Spline.Path path = new Spline.Path();
        path.path = new Vector3[3];
        path.path[0] = from;
        path.path[2] = target;

        Vector3 dir = path.path[0] - path.path[2];
        
        // Swaps x and y of the from-minus-target vector to bend the path sideways. From (0,0) to
        // (10,0), dir is (-10,0), offset (0,-10), midpoint (5,0) and control point (5,-4).
        Vector3 offset_dir = new Vector3(dir.y, dir.x, 0);

        Vector3 midDelta = (path.path[0] + path.path[2]) * 0.5f;
	    
	    path.path[1] = midDelta + offset_dir * 0.4f;
        
        float time = 0;

        while (time < duration)
        {
            Vector3 pos = Spline.Interp(path, time / duration, EasingType.Linear, true, true);

            clone.transform.position = pos;

            // Time advances only after the frame ends, so the last interpolated point can fall
            // short of the target; the snap after the loop covers that.
            yield return new WaitForEndOfFrame();

            time += Time.deltaTime;
        }

        clone.transform.position = target;
        clone.SetActive(false);

        lockSprite.gameObject.SetActive(isEnable);
    }

	/// <summary>
	/// Returns false when the progression has no entry for this stage.
	/// </summary>
	public bool IsAllMonstersDefeated()
	{
		TelreVo.Game.ServiceModel.Dtos.ProgressionStageDto stageDto = PlayerHelper.GetStageDto(StageId, Player.Instance.UserState.Progression);
		return ( stageDto == null ) ? false : stageDto.AllMonsterDefeated;
	}

    /// <summary>
    /// Unlocked means StageId appears in the UnlockedStages of any progression entry; an empty
    /// progression list gives false.
    /// </summary>
    public bool IsUnlocked()
    {
        List<TelreVo.Game.ServiceModel.Dtos.ProgressionDto> progression = Player.Instance.UserState.Progression;

        for(int i = 0; i < progression.Count; i++)
        {
            List<TelreVo.Game.ServiceModel.Dtos.ProgressionStageDto> unlockedStages = progression[i].UnlockedStages;

            if (unlockedStages.Find(e => e.Id == StageId) != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only when the stage's progression entry exists and its reward is not yet collected. A
    /// missing entry gives false here, as it does in IsCollectedCoinReward, so the two are not
    /// simple opposites.
    /// </summary>
    public bool HasCoinReward()
    {
        TelreVo.Game.ServiceModel.Dtos.ProgressionStageDto stageDto = PlayerHelper.GetStageDto(StageId, Player.Instance.UserState.Progression);

        if (stageDto != null)
        {
            return !stageDto.CollectedCoinReward;
        }

        return false;
    }

	public bool IsCollectedCoinReward()
	{
		TelreVo.Game.ServiceModel.Dtos.ProgressionStageDto stageDto = PlayerHelper.GetStageDto(StageId, Player.Instance.UserState.Progression);
		return ( stageDto == null ) ? false : stageDto.CollectedCoinReward;
	}

    /// <summary>
    /// Shows the wait panel and marks the local stage entry as collected before the server replies,
    /// then asks the server to clear the goo. The wait panel closes on any reply. On a Success
    /// reply it adds the stage's UnlockCoinReward coins, plays the coin sound, stops and hides the
    /// bubble, and reapplies the zoomed-in visual.
    /// </summary>
    public void CollectBubbleAndTapEffect()
    {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL);

        TelreVo.Game.ServiceModel.Dtos.ProgressionStageDto stageDto = PlayerHelper.GetStageDto(StageId, Player.Instance.UserState.Progression);
        stageDto.CollectedCoinReward = true;

        Connection.Instance.Server.ClearStageGoo(StageId, delegate (TelreVo.Net.Response response)
        {
            TelreVo.Game.ServiceModel.Dtos.ClearStageGooResponseDto result = response.Object as TelreVo.Game.ServiceModel.Dtos.ClearStageGooResponseDto;

            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);

            if (result != null && result.Status == TelreVo.Game.ServiceModel.Dtos.OperationStatus.Success)
            {
                int coins = GameData.Instance.StageData.FindStage(StageId).UnlockCoinReward;
                World.Instance.AddCoins(Vector3.zero, coins,50);

                AudioUtils.FireCustomEvent("CoinGet");

				if( rewardBubbleObject != null )
				{
	                rewardBubbleObject.animation.Stop();
				}
                showCoinCollectedReward(false);
                // On the main planet, zoomed-in at t = 0 keeps the planet white, and now that the
                // reward is collected it hides its main sprite and the blur's.
                SetVisual(true, 0);
            }
        });
    }
}
