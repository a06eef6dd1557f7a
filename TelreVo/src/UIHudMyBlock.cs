/*
 * Animates the player's HUD block sprite through a state machine that an outside caller advances
 * with Tick(dt). FlashMain pulses the block in place. EndResultJump flies the main and sub sprites
 * along splines to their end nodes and sets IsDone. PlaySkillActivate sweeps the block across the
 * screen, drops it down, then returns it to Idle. Awake captures the start pose and spline paths
 * before anything moves, and Initialize must run before the skill calls because they reuse
 * startLocalPosition. Leader-ability effects count down on their own timers in every state, and
 * their group is visible only while Idle.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

public class UIHudMyBlock : MonoBehaviour
{
    /// <summary>
    /// Tick dispatches on this value; Idle and Wait have no handler, so the block stays still in
    /// them until another public call changes the state.
    /// </summary>
    private enum AnimState
    {
        Idle,
        Flash,
        Result,
        Victory,
        SkillActivate,
		SkillActivateReturn,
        Return,
        Wait, // Wait for animation to be skipped.
    }
   
    public SpriteRenderer main, sub;
    public Transform endMainNode, endSubNode;
    public Transform mainAnchor, subAnchor; // Anchors are needed so that some hacky parenting can be avoided
                                            // when moving self to result camera; since mainAnchor has its transform animated,
                                            // the endMainNode parenting change won't interfere with the animation
    public Animation mainAnim, subAnim;
    /// <summary>
    /// Maps the 0..1 time fraction of the result jump to progress along mainEndPath, and to the
    /// blend of main's right axis toward Vector3.right.
    /// </summary>
    public AnimationCurve translateCurve;
	/// <summary>
	/// Shapes the 0..1 time fraction of the skill sweep into the lerp weight between
	/// animStartPosition and animEndPosition.
	/// </summary>
	public AnimationCurve skillActivateTranslateCurve;

    /// <summary>
    /// Set only by TickResult once both jumps finish; nothing here resets it after Awake.
    /// </summary>
    public bool IsDone { get; private set; }

    /// <summary>
    /// Seconds left in the current flash, counted down by TickFlash; its sine drives the pulse.
    /// </summary>
    float myblockShowTime;
    Vector3 myblockStartPos;
   	/// <summary>
   	/// World position that TickReturn brings the block back to; PlaySkillActivate refreshes it only
   	/// when called from Idle.
   	/// </summary>
   	Vector3 myblockWorldStartPos;
    Vector3 myblockStartScale;
    Spline.Path mainEndPath, subEndPath;
    /// <summary>
    /// Shared by the Result, Victory, SkillActivate, SkillActivateReturn and Return states; each
    /// entry point or state change zeroes it first.
    /// </summary>
    float timer;
    /// <summary>
    /// Time of the sub jump only; a value of zero is what triggers its clips to start.
    /// </summary>
    float timersub;
    /// <summary>
    /// Scratch vector reused for each computed position or scale instead of building a new one.
    /// </summary>
    Vector3 setter;
    /// <summary>
    /// Length in seconds of both result jumps and of the skill sweep.
    /// </summary>
    const float EndJumpDuration = 2;

    /// <summary>
    /// Main's right axis when the result jump starts; TickResult lerps from it toward
    /// Vector3.right.
    /// </summary>
    Vector3 startDirection;
    AnimState state;

    public GameObject confettiVfx;


    public ParticleSystem leaderAbilityVfx;
    float leaderAbilityVfxTimer;
    float leaderAbilityBubbleTimer;
    public UITextMeshShadow textLeaderAbility;
    /// <summary>
    /// Latched on the first EnableLeaderAbilityVfx call that passes its checks, so the text is
    /// built at most once.
    /// </summary>
    bool isTextLeaderAbilitySet = false;

    public ParticleSystem chargedVfx;
    public GameObject leaderAbilityBubble;
    public GameObject leaderAbilityGroup;

    public UICharacterDance mainDanceAnimator;
    public UICharacterDance subDanceAnimator;

    public ex3DSprite lunchboxBack;
    public ex3DSprite lunchboxFront;
    private Vector3 startLocalPosition;
	
	public	UITextMeshShadow MultiplayerPlayerNameText;

	/// <summary>
	/// Runs before any animation moves main, so the stored position and scale are the resting pose.
	/// Each spline has three points: a start 100 units toward the camera (negative z) from the
	/// sprite, a middle point (500 up for main, the origin for sub), and the end node.
	/// </summary>
	void Awake()
    {
        myblockWorldStartPos = main.transform.position;
        myblockStartPos = main.transform.localPosition;        
		myblockStartScale = main.transform.localScale;
        myblockShowTime = 0;

        mainEndPath = new Spline.Path()
        {
            path = new Vector3[] { main.transform.position + Vector3.forward * -100f, Vector3.up * 500f, endMainNode.position }
        };

        subEndPath = new Spline.Path()
        {
            path = new Vector3[] { sub.transform.position + Vector3.forward * -100f, Vector3.zero, endSubNode.position }
        };

        state = AnimState.Idle;
        IsDone = false;
	}

    public void Initialize()
    {
        // The sub sprite is only shown if the user's state says they had a sub.
        sub.enabled = Player.Instance.UserState.DidHaveMySub;
        // The HSL element colour is cast to Vector4 and used to tint both halves of the lunchbox.
        var color = (Vector4)ElementColor.GetHSLColor(Stage.Current.MyBlockElement);
        lunchboxBack.color = color;
        lunchboxFront.color = color;

        startLocalPosition = transform.localPosition;
    }

	/// <summary>
	/// Sets the flash length in seconds; TickFlash runs until it reaches zero and then snaps back
	/// to the start pose.
	/// </summary>
	public void FlashMain(float duration)
    {
        myblockShowTime = duration;
        state = AnimState.Flash;
    }

    /// <summary>
    /// The sub anchor is shrunk to 0.8 before its jump. The three main clips are queued so they
    /// play one after another. Main's right axis is pointed along its position from the world
    /// origin, and TickResult turns it to Vector3.right as it travels.
    /// </summary>
    public void EndResultJump()
    {   
        setter.Set(0.8f, 0.8f, 1);
        subAnchor.transform.localScale = setter;
       
        state = AnimState.Result;
        timer = 0;
        timersub = 0;
        mainAnim.Play("EndJoyJumpIn");
        mainAnim.PlayQueued("EndJoyMain");
        mainAnim.PlayQueued("EndJoyNoSpinMain");
        main.transform.right = startDirection = main.transform.position.normalized;      
    }

    public bool IsIdle()
    {
        return state == AnimState.Idle;
    }

    /// <summary>
    /// Lifts the block 50 units above its start and gives it full scale; RestoreLunchBox undoes
    /// this with 0.8 scale at the start position.
    /// </summary>
    public void PlaySkillCharged()
    {
        chargedVfx.gameObject.SetActive(true);
        chargedVfx.Play();
        transform.localScale = Vector3.one;
        transform.localPosition = startLocalPosition + Vector3.up * 50;
    }

    public void RestoreLunchBox()
    {
        chargedVfx.gameObject.SetActive(false);
        transform.localScale = Vector3.one * 0.8f;
        transform.localPosition = startLocalPosition;
        lunchboxBack.gameObject.SetActive(true);
        lunchboxFront.gameObject.SetActive(true);
    }

    Vector3 animStartPosition;
    Vector3 animEndPosition;
    Vector3 animStartRight;
    System.Action animEndCallback;

    public void PlaySkillActivate( Vector3 from, System.Action completeCallback)
    {
        if (state == AnimState.Idle)
        {
            myblockWorldStartPos = main.transform.position;
        }
        // Calls made during an activation or its return are ignored, so a second call can't
        // restart the sweep or replace the callback.
        if(state == AnimState.SkillActivate ||
            state == AnimState.SkillActivateReturn ||
            state == AnimState.Return)
        {
            return;
        }

        chargedVfx.gameObject.SetActive(false);
        transform.localScale = Vector3.one * 0.8f;
        transform.localPosition = startLocalPosition;

        mainDanceAnimator.enabled = false;
        state = AnimState.SkillActivate;
        timer = 0;

        animStartPosition = from;
        // Main's up axis points back toward the origin. Example: from = (100,0,0) gives up =
        // (-1,0,0) and an end of (100,0,0) - 3*(100,0,0) = (-200,0,0), twice as far on the
        // opposite side.
        animStartRight = -from.normalized;
        main.transform.up = animStartRight;
        animEndCallback = completeCallback;
        animEndPosition = from + -from * 3;


        mainAnim.Play("SkillActivate");
    }

    /// <summary>
    /// Victory clips are queued behind what is already playing, and each plays once; TickVictory
    /// only runs its timer up to 1.1 seconds.
    /// </summary>
    public void EndResultVictory()
    {
        mainAnim.wrapMode = WrapMode.Once;
        mainAnim.PlayQueued("EndJoyVictory");

        subAnim.wrapMode = WrapMode.Once;
        subAnim.PlayQueued("EndJoyVictorySub");
        timer = 0;

		state = AnimState.Victory;	
    }

    /// <summary>
    /// Can be called repeatedly: each call resets the timers (1 s for the particles, 2.5 s for the
    /// bubble), so the effect lasts while calls keep coming. The bubble animation restarts only
    /// when the bubble was hidden.
    /// </summary>
    public void EnableLeaderAbilityVfx()
    {
        if (!leaderAbilityVfx.gameObject.activeSelf)
        {
            leaderAbilityVfx.gameObject.SetActive(true);
        }

        if (leaderAbilityVfx.isStopped)
        {
            leaderAbilityVfx.Play();
        }
        leaderAbilityVfxTimer = 1;

        if (!leaderAbilityBubble.activeSelf)
        {
            leaderAbilityBubble.SetActive(true);
            leaderAbilityBubble.animation.Stop();
            leaderAbilityBubble.animation.Play();
        }

        leaderAbilityBubbleTimer = 2.5f;

        if (isTextLeaderAbilitySet == false && leaderAbilityGroup.activeSelf && Stage.Current != null)
        {
            var leaderAbility = Stage.Current.LeaderAbility;
            if (leaderAbility.Props != null)
            {
                var localization = GameData.Instance.Localization;
                // The text is the localised first ability name, a space, then the localised
                // "activated" label.
                var abilityName = localization.Get(leaderAbility.Props.Names[0]) + " ";
                abilityName += localization.Get(eLocalizationId.LEADER_ABILITY_ACTIVATED);

                textLeaderAbility.SetText(abilityName);
            }
            // Set even when Props is null, so the text is never retried.
            isTextLeaderAbilitySet = true;
        }
    }

    /// <summary>
    /// The state handler runs first, so a return to Idle in this tick shows the leader-ability
    /// group in the same tick.
    /// </summary>
    public void Tick(float dt)
    {
        switch (state)
        {
            case AnimState.Flash: TickFlash(dt); break;
            case AnimState.Result: TickResult(dt); break;
            case AnimState.Victory: TickVictory(dt); break;
            case AnimState.SkillActivate: TickSkillActivate(dt); break;
            case AnimState.SkillActivateReturn: TickSkillActivateReturn(dt); break;
            case AnimState.Return: TickReturn(dt); break;
        }

        var shouldActivate = state == AnimState.Idle;
        if (leaderAbilityGroup.activeSelf != shouldActivate)
        {
        	leaderAbilityGroup.SetActive(shouldActivate);
        }

        TickLeaderAbility(dt);
    }

    void TickSkillActivate(float dt)
    {
        timer += dt;

        // Clamped so the block rests at the end point on the final tick; after EndJumpDuration (2
        // s) the state moves on.
        float t = skillActivateTranslateCurve.Evaluate(Mathf.Clamp01(timer / EndJumpDuration));
        // The same BombHint depth offset is added to both ends, so z stays fixed during the sweep.
        main.transform.position = Vector3.Lerp(animStartPosition + Vector3.forward * UIDepthDefinition.BombHint, animEndPosition + Vector3.forward * UIDepthDefinition.BombHint, t);


        if (timer >= EndJumpDuration)
        {
            // Stretched to 3 by 5 and flipped upside down for the drop that follows.
            main.transform.localScale = new Vector3(3, 5, 1);
            main.transform.up = -Vector3.up;
            timer = 0;
            state = AnimState.SkillActivateReturn;
            main.animation.Stop();
            mainDanceAnimator.enabled = true;
            // Cleared after the call, so each activation fires its callback once.
            if (animEndCallback != null)
            {
                animEndCallback();
                animEndCallback = null;
            }
        }
    }

    void TickSkillActivateReturn(float dt)
    {
        timer += dt;
        float t;
        t = timer / 0.7f;
        // Over 0.7 s the block falls from y 1050 to y -1050 at z -100; Vector3.Lerp clamps t, so
        // overshooting timer doesn't overshoot the position.
        main.transform.position = Vector3.Lerp(Vector3.up * 1050f, Vector3.up * -1050f + Vector3.forward * -100, t);

        if (timer >= 0.7f)
        {
            state = AnimState.Return;
            main.transform.localScale = new Vector3(1, 0.5f, 1);
            main.transform.up = Vector3.up;
            // The resting scale from Awake wins over the value set just above.
            main.transform.localScale = myblockStartScale;
            timer = 0;
        }

    }

    void TickReturn(float dt)
    {
        timer += dt;
        float t;            
        t = timer / 0.2f;
        // Over 0.2 s the block rises from 100 units below its start; for example, at timer 0.1 it
        // is 50 units below.
        main.transform.position = Vector3.Lerp(myblockWorldStartPos + Vector3.down * 100, myblockWorldStartPos, t);
            
        if (timer >= 0.2f)
        {
            main.transform.position = myblockWorldStartPos;
            main.transform.localScale = myblockStartScale;
            state = AnimState.Idle;
            // Also hides the charged effect and brings back the lunchbox at 0.8 scale.
            RestoreLunchBox();
        }
    }

    void TickVictory(float dt)
    {
		if(timer >= 1.1f)
		{
			return;
		}
		
        timer += dt;
    }

    /// <summary>
    /// The weight w = clamp01(2*sin(pi*remaining)) is 0 at remaining 1, about 0.62 at 0.9, and 1
    /// from 5/6 down to 1/6. So a 1 s flash grows toward 6x scale and toward a point nearer the
    /// camera, holds there, then shrinks back. The rotation wobbles ±15° twice per second.
    /// </summary>
    void TickFlash(float dt)
    {
        if (myblockShowTime > 0)
        {
            myblockShowTime -= dt;
            // The target is the world point (0,0,-50), converted into the parent's local space so
            // that it can be blended with the local start position.
            main.transform.localPosition = Vector3.Lerp(myblockStartPos, main.transform.parent.InverseTransformPoint(-Vector3.forward * 50), Mathf.Clamp01(Mathf.Sin(myblockShowTime * Mathf.PI) * 2));
            main.transform.localScale = Vector3.Lerp(myblockStartScale, Vector3.one * 6, Mathf.Clamp01(Mathf.Sin(myblockShowTime * Mathf.PI) * 2));
            main.transform.localEulerAngles = Vector3.forward * 15 * Mathf.Sin(4 * myblockShowTime * Mathf.PI);
        }
        else
        {
            main.transform.localPosition = myblockStartPos;
            main.transform.localScale = myblockStartScale;
            main.transform.localEulerAngles = Vector3.zero;
            state = AnimState.Idle;
        }
    }

    /// <summary>
    /// On the first tick with dt &gt; 0, timer is already positive, so the sub jump starts in the
    /// same tick as main. When each anchor arrives, it is parented to its end node and zeroed
    /// there.
    /// </summary>
    void TickResult(float dt)
    {
        timer += dt;
        float t = Mathf.Clamp01(timer / EndJumpDuration);
        float translateProgress = translateCurve.Evaluate(t);

        setter = Spline.Interp(mainEndPath, translateProgress, EasingType.Linear, false, false);
        // The z value is forced to the end node's depth, so only x and y follow the spline.
        setter.z = endMainNode.position.z;
        mainAnchor.position = setter;
        main.transform.right = Vector3.Lerp(startDirection, Vector3.right, translateProgress);

        // The childCount check makes the reparent happen once; later ticks skip it because the
        // anchor is now a child.
        if (timer >= EndJumpDuration && endMainNode.childCount == 0)
        {
            mainAnchor.parent = endMainNode;
            mainAnchor.localPosition = Vector3.zero;
        }

        if (timer > 0) // Sub jump
        {
            if (timersub == 0)
            {
                subAnim.Play("EndJoyJumpInSub");
                subAnim.PlayQueued("EndJoySub");
            }

            timersub += dt;
            t = Mathf.Clamp01(timersub / EndJumpDuration);
            // Unlike main, the sub uses the raw time fraction with no curve, and both flags are
            // passed as true.
            setter = Spline.Interp(subEndPath, t, EasingType.Linear, true, true);
            setter.z = endSubNode.position.z;
            subAnchor.position = setter;

            if (timersub >= EndJumpDuration && endSubNode.childCount == 0)
            {
                subAnchor.parent = endSubNode;
                subAnchor.localPosition = Vector3.zero;
            }
        }

        // Wait has no tick handler, so the block holds its place until EndResultVictory or another
        // call changes the state.
        if (timer >= EndJumpDuration && timersub >= EndJumpDuration)
        {
            IsDone = true;
            state = AnimState.Wait;
        }
    }

    /// <summary>
    /// When the particle timer runs out, emission is stopped, but the object is only switched off
    /// once IsAlive reports that no particles remain. The bubble, by contrast, is hidden as soon as
    /// its timer expires.
    /// </summary>
    void TickLeaderAbility(float dt)
    {
        if (leaderAbilityVfxTimer > 0)
        {
            leaderAbilityVfxTimer -= dt;
            if (leaderAbilityVfxTimer <= 0)
            {
                leaderAbilityVfx.Stop();
            }
        }
        else
        {
            if (leaderAbilityVfx.gameObject.activeSelf && !leaderAbilityVfx.IsAlive())
            {
                leaderAbilityVfx.gameObject.SetActive(false);
            }
        }

        if(leaderAbilityBubbleTimer > 0)
        {
            leaderAbilityBubbleTimer -= dt;
            if(leaderAbilityBubbleTimer <= 0)
            {
                leaderAbilityBubble.SetActive(false);
            }
        }
    }
}
