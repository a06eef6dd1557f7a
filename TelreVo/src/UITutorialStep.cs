/*
 * Base for tutorial steps: it holds the texts each overlay shows and the hooks the controller
 * calls. The controller registers callbacks once per step, calls OnBegin on start and on each
 * retry, forwards board drag, idle and update events, and calls OnEnd when it moves on. OnBegin
 * sets up the overlays and reports whether the step is interactive. ValidateStep closes a step: a
 * complete step goes to the controller's OnStepComplete, and any other goes through OnFail to the
 * failure page. Helpers rebuild the board and the monsters from a stage setup, and dim or lock
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using TelreVo.Game.Shared;
using TelreVo;

public abstract class UITutorialStep
{
    // subclasses must set these values to appear in the tutorial overlay
    protected string interactiveOverlayUpper;
    protected string interactiveOverlayMain;
    protected string interactiveOverlayDesc;
    protected string infoOverlayUpper;
    protected string infoOverlayMain;
    protected string infoOverlayDesc;
    protected string failureOverlayUpper;
    protected string failureOverlayMain;

    protected Sprite splashSprite = null;

    /// <summary>
    /// True between the start and the end of a block drag.
    /// </summary>
    protected bool inputting;
    protected bool complete;

    public bool IsDone { get; protected set; }

    // called when beginning this tutorial step, use to
    // setup the gameboard and characters' state
    public virtual bool OnBegin()
    {
        SetupOverlay();
        return IsInteractive();
    }

    public virtual void OnEnd()
    {
    }

    // tutorial steps which no longer require input
    // should overwrite this method
    protected virtual bool IsInteractive()
    {
        return true;
    }

    /*
     * These callbacks allow the tutorial step to respond to
     * state changes
     * */
    public virtual void RegisterCallbacks()
    {
    }

    public virtual void DeregisterCallbacks()
    {
    }

    /*
     * Overlay stuff
     * */
    public virtual void FlyIn()
    {
    }

    public virtual void FlyOut()
    {
    }

    // setup the overlay for this tutorial step
    protected void SetupOverlay()
    {
        UITutorialController tcon = Singleton<UITutorialController>.Instance;
        // All three overlays are switched on so their text and animation can be set, then switched
        // off again; gameObject.SetActive is called directly, so no FlyIn starts.
        tcon.interactiveOverlay.gameObject.SetActive(true);
        tcon.infoOverlay.gameObject.SetActive(true);
        tcon.failureOverlay.gameObject.SetActive(true);

        tcon.interactiveOverlay.SetText(interactiveOverlayUpper, interactiveOverlayMain, interactiveOverlayDesc);
        tcon.infoOverlay.SetText(infoOverlayUpper, infoOverlayMain, infoOverlayDesc);
        tcon.failureOverlay.SetText(failureOverlayUpper, failureOverlayMain, string.Empty);
        // Assets are looked up by the step's ToString, which for these classes is the type name,
        // e.g. UI/Tutorial/Animations/UITutorialStepAllClear; SetAnimation ignores null, so a
        // missing asset leaves the previous animation in place.
        UITutorialAnimation animAsset = Resources.Load<UITutorialAnimation>("UI/Tutorial/Animations/" + this.ToString());
        tcon.interactiveOverlay.SetAnimation(animAsset);
        tcon.infoOverlay.SetAnimation(animAsset);
        tcon.failureOverlay.SetAnimation(animAsset);
        tcon.interactiveOverlay.gameObject.SetActive(false);
        tcon.infoOverlay.gameObject.SetActive(false);
        tcon.failureOverlay.gameObject.SetActive(false);


        splashSprite = Resources.Load<Sprite>("UI/Tutorial/Splash/" + this.ToString());
        // The splash is replaced only when one is found; otherwise the info overlay keeps its
        // previous sprite.
        if (splashSprite) tcon.infoOverlay.SetSplash(splashSprite);
    }

    public virtual void OnComplete()
    {
        Singleton<UITutorialController>.Instance.OnStepComplete();
    }

    /*
     * Stage stuff, called from UITutorialController
     * */

    // Before this block was selected
    public virtual void OnBeginDrag(Slot slot)
    {
        inputting = true;
    }

    // After this block was deselected (!) Not dragged
    public virtual void OnEndDrag(Slot slot, bool didMatch, bool didDragMatch)
    {
        inputting = false;
    }

    // when all connecting is done
    public virtual void OnBoardIdle()
    {
    }

    public virtual void OnUpdate(float dt)
    {
    }

    public virtual void OnFail()
    {
        Singleton<UITutorialController>.Instance.OnStepFail();
    }

    protected virtual void ValidateStep()
    {
        if (complete)
            OnComplete();
        else
            OnFail();
    }

    /*
     * Scripted cinematics here
     * */
    protected void SetupBoard(int starId, bool disableBoard = true, Action<Slot, Block> perBlockAction = null)
    {

        // Only slots named by the setup change: entries with an index outside the board or a NULL
        // block type are skipped. Each remaining slot gets its lock flag, drops its old block and
        // receives a fresh pooled block linked both ways, after which perBlockAction can adjust
        // it.
        StageSetupResource stage = Stage.Current.Resource.GetSetup(starId);
        List<StageSlotResource> slots = stage.Slots;
        Slot[] gameSlots = Stage.Current.Board.Slots;

        // spawn tutorial blocks
        for (int i = 0; i < slots.Count; i++)
        {
            var s = slots[i];

            if (s.SlotIndex < 0 || s.SlotIndex >= gameSlots.Length)
                continue;
            if (s.BlockType == BlockType.NULL)
                continue;

            Slot slot = gameSlots[s.SlotIndex];

            slot.isLocked = s.IsLocked;
            slot.FreeBlock();

            Block blockObj = BlockPool.Instance.Allocate(s.BlockType, s.BlockId, Vector3.zero);

            blockObj.Position = slot.Position;
            blockObj.Slot = slot;
            slot.block = blockObj;

            if (perBlockAction != null)
                perBlockAction(slot, blockObj);
        }
    }

    // visually disables this block for the input of the player
    protected void DisableBlock(Block block, bool disable = true)
    {
        DisableSelect(block, disable, disable);

        // fade block to 20% opacity
        Color blockColor = block.sprite.color;
        blockColor.a = disable ? .2f : 1f;
        block.sprite.color = blockColor;

        // darken connectors
        for (int i = 0; i < block.Connectors.Count; i++)
            block.Connectors[i].sprite.color = blockColor;

        HeroBlock heroBlock = block as HeroBlock;
        if (heroBlock != null)
            heroBlock.Hero.gameObject.SetActive(!disable);
    }

    // forces input (for both swapping and/or selecting)
    protected void DisableSelect(Block block, bool disableSelect = true, bool disableSwap = true)
    {
        block.CanSelect = !disableSelect;
        block.CanSwap = !disableSwap;
    }

    // spawns and sets a character up on a slot
    protected void SetupMonsters(int starId)
    {
        StageSetupResource stage = Stage.Current.Resource.GetSetup(starId);
        Slot[] gameSlots = Stage.Current.Board.Slots;
        List<StageMonsterWaveResource> waves = stage.MonsterWaves;
        // A negative wave index is treated as wave 0, and an index past the last wave moves
        // nothing; monster i moves to the slot of setup entry i, for as many entries as both lists
        // hold.
        int waveIdx = Stage.Current.CurrentMonsterWaveIndex;
        if (waveIdx < waves.Count)
        {
            if (waveIdx < 0) waveIdx = 0;
            List<StageCharacterResource> monstersRes = waves[waveIdx].Monsters;
            List<StageMonster> monsters = Stage.Current.Monsters;

            for (int i = 0; i < monstersRes.Count; i++)
            {
                if (i >= monsters.Count) break;
                monsters[i].StartCoroutine(MoveMonsterToSlot(monsters[i], gameSlots[monstersRes[i].SlotIndex]));
            }
        }
    }

    protected IEnumerator MoveMonsterToSlot(StageMonster monster, Slot slot, Action action = null)
    {
        Vector3 startPos = monster.transform.position;
        Vector3 endPos = slot.transform.position;
        endPos.z = startPos.z;
        float time = 0f;
        float duration = 1f;
        while (time < duration)
        {
            float mid = time/duration;
            float yoffset = Mathf.Sin(mid*Mathf.PI);
            // Example: halfway (mid 0.5) the sine is 1, so the monster is 250 units above the
            // straight line; z keeps its start value.
            monster.transform.position = Vector3.Lerp(startPos, endPos, mid)+Vector3.up*yoffset*250f;
            yield return new WaitForEndOfFrame();
            // Time runs 1.5 times faster than real time, so the duration of 1 lasts about 0.67s.
            time += Time.deltaTime*1.5f;
        }
        if(action != null)
            action();
    }
}
