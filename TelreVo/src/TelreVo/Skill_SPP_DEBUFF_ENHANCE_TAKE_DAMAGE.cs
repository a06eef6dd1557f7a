/*
 * Raises heroes' attack while player-made matches are spent. Each matched group adds a rank-based
 * amount to the BaseAttackMultiplier of every hero block in it, and each tracked group's removal
 * uses up one jet until none remain. Activation reopens input, matching and the stage timer and
 * attaches a target effect to every monster. Deactivate unsubscribes and releases those effects.
 */
using UnityEngine;
using TelreVo.Game.Shared;
using System.Collections.Generic;

namespace TelreVo
{
    public class Skill_SPP_DEBUFF_ENHANCE_TAKE_DAMAGE : Skill
    {
        public Skill_SPP_DEBUFF_ENHANCE_TAKE_DAMAGE(SkillProperties props, int level)
            : base(props, level)
        {
        }

        #region Variables
        /// <summary>
        /// Number of player-made group removals left before the skill ends (rank param 0).
        /// </summary>
        private int jetCount;
        /// <summary>
        /// Rank param 1 as a fraction: 15 becomes 0.15, added per hero block per match.
        /// </summary>
        private float increaseUnit;
        private List<GameObject> debuffVfxs = new List<GameObject>();
        /// <summary>
        /// Non-auto groups that were matched but not yet removed; only these count down jetCount.
        /// </summary>
        private List<Group> matchedGroup = new List<Group>();
        #endregion Variables

        #region Methods

        protected override void ActivateFunction()
        {
            base.ActivateFunction();
            jetCount = GetParam(Rank, 0).GetInt();
            increaseUnit = (float)GetParam(Rank, 1).GetInt() / 100f;
            matchedGroup.Clear();
            debuffVfxs.Clear();

            // set event handler
            Stage.Current.Logic.GroupMatchedEvent += OnGroupMatched;
            Stage.Current.Logic.GroupRemovedEvent += OnGroupRemoved;
            Stage.Current.Board.InputEnabled = true;
            Stage.Current.Logic.IsBlockMatchingEnabled = true;
            Hud.Instance.darkField.gameObject.SetActive(false);

            Stage.Current.Logic.SetPauseStageTimer(false);

            // set target visual
            for (int i = 0; i < Stage.Current.Monsters.Count; i++)
            {
                GameObject vfxs = PlayTargetVisual(Rank, Stage.Current.Monsters[i]);
                // Effects are parented to their monster so they follow it, and they are kept for
                // release in Deactivate.
                vfxs.transform.parent = Stage.Current.Monsters[i].transform;
                debuffVfxs.Add(vfxs);
            }
        }

        protected override void Deactivate()
        {
            // remove event handler
            Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;
            Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;

            // release target visual
            for (int i = 0; i < debuffVfxs.Count; i++)
            {
                ObjectPool.Instance.ReleaseObject(debuffVfxs[i]);
            }
            debuffVfxs.Clear();

            base.Deactivate();
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);
        }

        /// <summary>
        /// The bonus applies to auto-matches too. Only player-made groups are tracked, and only
        /// those return true.
        /// </summary>
        private bool OnGroupMatched(Group group)
        {
            for(int i = 0; i < group.blocks.Count; i++)
            {
                HeroBlock heroBlock = group.blocks[i].block as HeroBlock;
                if(heroBlock == null)
                {
                    continue;
                }

                heroBlock.Hero.BaseAttackMultiplier += increaseUnit;
            }

            if (group.isAutoMatch)
            {
                return false;
            }
            matchedGroup.Add(group);

            return true;
        }

        /// <summary>
        /// Ignores auto-matches and untracked groups. A tracked group is forgotten and spends a
        /// jet, and the skill ends when the count reaches zero.
        /// </summary>
        private bool OnGroupRemoved(Group group)
        {
            if (group.isAutoMatch)
            {
                return false;
            }

            if (!matchedGroup.Contains(group))
            {
                return false;
            }

            matchedGroup.Remove(group);

            jetCount--;

            if (jetCount <= 0)
            {
                Deactivate();
            }

            return true;
        }
        #endregion Methods
    }
}
