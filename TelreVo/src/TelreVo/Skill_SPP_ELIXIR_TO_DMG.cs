/*
 * Runs a drag-timed damage boost skill. While it is active the stage timer keeps running, so the
 * seconds spent dragging become an attack multiplier of 1 plus elapsed time times a rank
 * parameter, shown live beside the dragged block with one decimal. ActivateFunction subscribes
 * four board events. OnBeginDragBlock records the timer and OnDragGroupRefreshEvent updates the
 * label. OnEndDragBlock either removes a short group directly or, for four or more blocks,
 * disables input and arms jetPowerUp so OnMatchGroupsJetEvent applies the multiplier and picks
 * targets. Each finished drag calls DeactivateAttempt, and after the rank's count of drags the
 * skill unsubscribes in Deactivate after a half-second delay.
 */
using TelreVo.Game.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TelreVo
{
    // SPP_ELIXIR_TO_DMG (Motorick Wall-E)
    // - 드래그한 블럭이 4개 이상일 때, 해당 블럭 드래그한 시간에 비례해서 데미지 증가하도록 설정해주세요.
    // - 실시간 배율 수치로 보여주세요.(소수점 첫째자리까지 표시)
    public class Skill_SPP_ELIXIR_TO_DMG : Skill
    {
        /// <summary>
        /// Per-second growth rate read from rank parameter 1 on activation; it is not the final
        /// multiplier, which CalculateMultiplier derives from it.
        /// </summary>
        float dmgMultiplier = 0;
        /// <summary>
        /// Holds PlayTimer.TimeLeft at drag start, then after OnEndDragBlock holds the elapsed drag
        /// seconds, because the timer counts down.
        /// </summary>
        float timeAcc = 0;
        /// <summary>
        /// Maximum number of monsters one powered-up jet hits, from rank parameter 2.
        /// </summary>
        int targetCount;

        /// <summary>
        /// count is how many finished drags the skill allows (rank parameter 0); completeCount
        /// counts them in DeactivateAttempt.
        /// </summary>
        int count, completeCount;
        /// <summary>
        /// Positive only while the skill waits to deactivate; TickFunction counts it down.
        /// </summary>
        float delayToExit;

        /// <summary>
        /// Set only when a drag of four or more blocks ends, so OnMatchGroupsJetEvent acts once per
        /// such drag.
        /// </summary>
        bool jetPowerUp;
        List<StageMonster> toDamage = new List<StageMonster>();

        GameObject dragVfx;
        Block dragBlock;
        SimpleTextAnimator text;

        /// <summary>
        /// One tint per rank, indexed by Rank - 1 and filled once by SpecialHandling.
        /// </summary>
        Color[] backgroundTint = new Color[3];

        public Skill_SPP_ELIXIR_TO_DMG(SkillProperties props, int level)
            : base(props, level)
        {
            // Builds a private copy of the bonus text prefab and replaces its text item with the
            // right-aligned red shadow text mesh created below.
            text = (UnityEngine.Object.Instantiate(BoardVfx.Instance.textTechnicalBonus.gameObject) as GameObject).GetComponent<SimpleTextAnimator>();

            var textObject = new GameObject();
            textObject.SetActive(false);

            text.textItemA = textObject.AddComponent<UITextMeshShadow>();
            text.textItemA.skinColor = UITextMeshShadow.SkinColor.Red;
            text.textItemA._characterSize = 60;
            text.textItemA._alignment = TextAlignment.Right;
            text.textItemA._anchor = TextAnchor.MiddleRight;
            text.textItemA.dropShadow = false; // font defalut is drop shadow .. 

            textObject.SetActive(true);
            textObject.transform.parent = text.localizedElement.transform.parent;
            textObject.transform.localPosition = Vector3.zero;
            textObject.transform.localScale = Vector3.one;

            // Hidden until a drag begins; the number graphic is hidden so only textItemA shows the
            // multiplier.
            text.gameObject.SetActive(false);
            text.graphicNumItemA.gameObject.SetActive(false);
            text.keepInView = false;
            text.localizedElement.transform.localPosition = new Vector3(180, 0, 0);

            // Removes the animator component, so only the position and text set in
            // OnDragGroupRefreshEvent drive the label.
            UnityEngine.Object.Destroy(text.animator);
        }

        bool specialHandlingChecked = false;
        /// <summary>
        /// Fills backgroundTint once per skill instance from the main hero of the owner block: one
        /// character id gets mixed colors, another gets all red, and every other id gets all green.
        /// </summary>
        void SpecialHandling()
        {
            if (specialHandlingChecked)
                return;

            specialHandlingChecked = true;
            var hero = CharacterPool.Instance.GetHeroTemplate(SkillOwnerBlockId, CharacterRole.Main);

            switch (hero.characterId.ToString())
            {
                case "CBS_CHAR_CANDY_MONSTER_044": // 꿀짱구
                    {
                        backgroundTint[0] = Color.green;
                        backgroundTint[1] = Color.red;
                        backgroundTint[2] = GameConfig.Instance.elementColors[4];
                    }
                    break;

                case "CBS_CHAR_CANDY_MONSTER_051": // 타라시니 젤리파운드
                    {
                        backgroundTint[0] = Color.red;
                        backgroundTint[1] = Color.red;
                        backgroundTint[2] = Color.red;
                    }
                    break;

                default:
                    {
                        backgroundTint[0] = Color.green;
                        backgroundTint[1] = Color.green;
                        backgroundTint[2] = Color.green;
                    }
                    break;
            }
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);

            // Once delayToExit is armed, the skill only waits, and it deactivates when the delay
            // reaches zero.
            if (delayToExit > 0)
            {
                delayToExit -= dt;
                if (delayToExit <= 0)
                    Deactivate();

                return;
            }
        }

        protected override void ActivateFunction()
        {
            SpecialHandling();
            base.ActivateFunction();


            count = GetParam(Rank, 0).GetInt();
            dmgMultiplier = GetParam(Rank, 1).GetFloat();
            targetCount = GetParam(Rank, 2).GetInt();
            completeCount = 0;
            delayToExit = 0;


            // Rank is used as a 1-based index here, so it must be 1 to 3.
            TintBackground(backgroundTint[Rank - 1]);
            Stage.Current.Board.InputEnabled = true;

            Stage.Current.Logic.IsBlockMatchingEnabled = true;
            Hud.Instance.darkField.gameObject.SetActive(false);
            // The stage timer must run, because drag time is measured as the drop in
            // PlayTimer.TimeLeft.
            Stage.Current.Logic.SetPauseStageTimer(false);
            // Charge stays off while the skill is active; Deactivate restores it from the player's
            // unlocks.
            Stage.Current.Board.EnableCharge = false;

            // These subscriptions are removed only in Deactivate.
            Stage.Current.Board.BeginDragBlockEvent += OnBeginDragBlock;
            Stage.Current.Board.DragGroupRefreshEvent += OnDragGroupRefreshEvent;
            Stage.Current.Board.EndDragBlockEvent += OnEndDragBlock;

            Stage.Current.Board.MatchGroupsJetEvent += OnMatchGroupsJetEvent;
        }

        void OnBeginDragBlock(Slot slot)
        {
            timeAcc = Stage.Current.PlayTimer.TimeLeft;
            dragVfx = base.PlayBlockVisual(Rank, slot.block);

            dragBlock = slot.block;
            text.gameObject.SetActive(true);
        }

        void OnDragGroupRefreshEvent(List<Block> blocks)
        {
            AudioUtils.FireCustomEvent("EnemyAngerGaugeFill");

            // Example: with dmgMultiplier 0.5 and 3 seconds dragged, 1 + 3 * 0.5 gives the label
            // 2.5; the second sound plays only when the shown text changes from a non-empty
            // previous value.
            var str = string.Format("{0:0.0}", CalculateMultiplier(timeAcc - Stage.Current.PlayTimer.TimeLeft));
            if (string.IsNullOrEmpty(text.textItemA.GetText())==false && text.textItemA.GetText() != str)
            {
                AudioUtils.FireCustomEvent("GachaCollectedChar02");
            }

            text.SetTextA(str, true);

            // Places the label up and to the left of the block where the drag began, at a depth in
            // front of skill screen effects.
            var pos = dragBlock.Position;
            pos.x -= 200;
            pos.y += 100;
            pos.z = UIDepthDefinition.SkillScreenVfx * 2;
            text.transform.position = pos;
        }

        void OnEndDragBlock(Slot slot, bool didMatch, bool didDragMatch)
        {
            text.gameObject.SetActive(false);

            if (dragVfx != null)
            {
                UnityEngine.Object.Destroy(dragVfx.gameObject);
                dragVfx = null;
            }

            Group group = null;
            // Finds the board group holding the block where the drag started; group stays null if
            // that block is in no group.
            for (int i = 0; i < Stage.Current.Board.BoardGroups.Count; ++i)
            {
                var g = Stage.Current.Board.BoardGroups[i];
                if (g.Contains(dragBlock))
                {
                    group = g;
                    break;
                }
            }

            // Turns the start time into elapsed seconds; for example, 40 left at start and 37 left
            // now gives 3.
            timeAcc -= Stage.Current.PlayTimer.TimeLeft;

            dragBlock = null;

            // Drags under four blocks still count as an attempt; if a group exists, its hero
            // blocks get the multiplier and the group is removed directly through a remover.
            if (group == null || group.blocks.Count < 4)
            {
                if (group != null)
                {
                    var multiplier = CalculateMultiplier(timeAcc);
                    for (int i = 0; i < group.blocks.Count; ++i)
                    {
                        var trackedBlock = group.blocks[i];
                        if (trackedBlock.block is HeroBlock)
                            (trackedBlock.block as HeroBlock).Hero.BaseAttackMultiplier = multiplier;
                    }

                    var remover = CreateRemover(group);
                    Stage.Current.Board.AddBlockRemover(remover);
                }

                DeactivateAttempt();
            }
            else
            {
                // prevent multiple jet power up
                Stage.Current.Board.InputEnabled = false;
                // Input stays off until DeactivateAttempt re-enables it after the jet event has
                // been handled.
                jetPowerUp = true;
            }
        }

        void OnMatchGroupsJetEvent(List<Group> groups)
        {
            // Jets that did not come from a qualifying drag pass through untouched.
            if (jetPowerUp == false)
                return;

            jetPowerUp = false;

            // Reuses the elapsed seconds that OnEndDragBlock left in timeAcc.
            var multiplier = CalculateMultiplier(timeAcc);

            // clamp target count..
            toDamage.Clear();
            toDamage.AddRange(Stage.Current.Monsters);
            // Sorts monsters by health, highest first; the loop below takes the top targetCount,
            // but it adds at least one whenever any monster exists, even if targetCount is zero.
            toDamage.Sort((m1, m2) => { return (int)(m2.Health - m1.Health); });

            var targets = new List<StageCharacter>(targetCount);
            for (int i = 0; i < toDamage.Count; ++i)
            {
                targets.Add(toDamage[i]);
                if (targets.Count >= targetCount)
                    break;
            }

            for (int i = 0; i < groups.Count; ++i)
            {
                var group = groups[i];
                for (int k = 0; k < group.blocks.Count; ++k)
                {
                    var trackedBlock = group.blocks[k];
                    if (trackedBlock.block is HeroBlock)
                        (trackedBlock.block as HeroBlock).Hero.BaseAttackMultiplier = multiplier;
                }

                // Every group in the jet shares the same targets list and may attack several
                // targets.
                group.Targets = targets;
                group.AllowMultipleTargetAttack = true;
            }

            BoardVfx.Instance.cameraShake.Shake(20f, 0.5f);

            DeactivateAttempt();
        }

        /// <summary>
        /// After count completed drags, arms a half-second exit delay; otherwise re-enables input
        /// for the next drag.
        /// </summary>
        void DeactivateAttempt()
        {
            ++completeCount;
            if (completeCount >= count)
                delayToExit = 0.5f;
            else
                Stage.Current.Board.InputEnabled = true;
        }

        protected override void Deactivate()
        {
            // Restores the untinted background and detaches all four handlers, so later drags are
            // unaffected.
            TintBackground(Color.white);
            Stage.Current.Board.BeginDragBlockEvent -= OnBeginDragBlock;
            Stage.Current.Board.DragGroupRefreshEvent -= OnDragGroupRefreshEvent;
            Stage.Current.Board.EndDragBlockEvent -= OnEndDragBlock;
            Stage.Current.Board.MatchGroupsJetEvent -= OnMatchGroupsJetEvent;

            var role = Player.Instance.UserState.Dto;
            // Charge is re-enabled only if the player has unlocked it.
            Stage.Current.Board.EnableCharge = PlayerHelper.HasUnlockedCharge(role, GameData.Instance.CharacterData, GameData.Instance.SkillData);

            base.Deactivate();
        }

        float CalculateMultiplier(float timeSpan)
        {
            return 1 + timeSpan * dmgMultiplier;
        }

        /// <summary>
        /// Wraps one group in a remover started with no sorting and no waiting.
        /// </summary>
        BlockRemover CreateRemover(Group group)
        {
            var groups = new List<Group>();
            groups.Add(group);

            var remover = new BlockRemover();
            remover.Initialize(groups, false, 0f, BlockRemover.Options.NO_SORT | BlockRemover.Options.NO_WAIT);
            return remover;
        }

    }
}
