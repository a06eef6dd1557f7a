/*
 * A Skill base for effects that load several targets in turn. After ActivateFunction, FindSlot
 * fills toAddLoad and a shuffled index list is built. TickFunction then runs a timed loop for
 * count iterations: OnAddLoad, then OnPlayVfx repeated vfxRepeatCountMax times, then a pause and
 * the next iteration. It finishes with Deactivate after a short delay. Its own State enum and
 * state field are separate from the base SkillState. Subclasses supply the hooks and may set
 * introDelay or manual input.
 */
using System;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class Skill_BlockLoadGroup : Skill
    {
        protected List<Block> toAddLoad = new List<Block>();
        protected List<int> generated = new List<int>();
        protected float DelayBetweenBlocks = 0.5f;
        /// <summary>
        /// Number of SpawnSub/PlayVfx iterations before Exit.
        /// </summary>
        protected int count = 1;
        protected int blockCount;
        protected int loadCount;
        protected int vfxRepeatCountMax = 1;
        protected float vfxRepeatInterval = 0.5f;
        protected bool isManualInput;
        protected float introDelay;

        private int vfxRepeatCount;
        private int completeCount;
        protected State state;
        private float delayTimer;
        private const float DelayToExit = 0.5f;
        private float subEnterDelay;

        public Skill_BlockLoadGroup(SkillProperties props, int level) : base(props, level) 
        {
            subEnterDelay = 0.15f;
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);

            if (!IsActive)
            {
                return;
            }

            // While introDelay runs, the loop is paused. OnIntroEnd fires on the frame it reaches
            // zero, and the loop starts on the next frame.
            if (introDelay > 0f)
            {
                introDelay -= dt;

                if (introDelay <= 0f)
                {
                    OnIntroEnd();
                }
                
                return;
            }

            if (delayTimer > 0f)
            {
                delayTimer -= dt;
            }
            else
            {
                // Each step runs only on a frame where the timer is already used up. With count 2
                // and one repeat, the waits are 0.5s, SpawnSub, 0.15s, PlayVfx, 0.5s, SpawnSub,
                // 0.15s, PlayVfx, 0.5s, and then Exit.
                switch (state)
                {
                    case State.SpawnSub:
                        OnAddLoad(completeCount);
                        delayTimer = subEnterDelay;
                        state = State.PlayVfx;
                        AudioUtils.FireCustomEvent("GachaInstallmentBounce");
                        break;
                        
                    case State.PlayVfx:
                        OnPlayVfx(completeCount);
                        vfxRepeatCount++;
                        
                        if (vfxRepeatCount < vfxRepeatCountMax)
                        {
                            delayTimer = vfxRepeatInterval;
                        }
                        else
                        {
                            vfxRepeatCount = 0; 
                            delayTimer = DelayBetweenBlocks;
                            completeCount++;

                            if (completeCount >= count)
                            {
                                delayTimer = DelayToExit;
                                state = State.Exit;
                            }
                            else
                            {
                                state = State.SpawnSub;
                            }
                        }

                        break;
                    
                    case State.Exit:
                        // Deactivate clears IsActive, so this branch runs only once.
                        Deactivate();
                        break;
                }
            }
        }

        protected bool CanChange(Block block)
        {
            if (null == block)
            {
                return false;
            }

            // A block qualifies only if it is a HeroBlock that can detonate, is in place and is
            // not locked.
            if (!block.CanDetonate || !block.IsInPlace || block.IsLocked)
            {
                return false;
            }

            HeroBlock myblock = block as HeroBlock;

            if (myblock == null)
            {
                return false;
            }

            return true;
        }

        protected virtual void OnIntroEnd() { }
        protected virtual void FindSlot() { }
        protected virtual void OnAddLoad(int id) { }
        protected virtual void OnPlayVfx(int id) { }

        /// <summary>
        /// Hides the base Skill.State inside this class and its subclasses.
        /// </summary>
        protected enum State
        {
            None,
            SpawnSub,
            PlayVfx,
            Exit,
        }

        /// <summary>
        /// Fills generated with a random ordering of 0 to toAddLoad.Count-1, redrawing any index
        /// already taken. For 3 blocks it could produce [2, 0, 1]. An empty list gives an empty
        /// result.
        /// </summary>
        protected void GenerateRandomIndices()
        {
            generated.Clear();
            System.Random rand = new System.Random();

            for (int i = 0; i < toAddLoad.Count; ++i)
            {
                int index;

                do
                {
                    index = rand.Next(0, toAddLoad.Count);
                }
                while (generated.Exists(val => val == index));

                generated.Add(index);
            }
        }

        protected override void ActivateFunction()
        {
            // Cleared before the base call, so FindSlot below starts from an empty list.
            toAddLoad.Clear();
            base.ActivateFunction();
            completeCount = 0;

            if (isManualInput)
            {
                // In manual mode the loop waits in None until a subclass changes state.
                state = State.None;
                return;
            }

            FindSlot();
            GenerateRandomIndices();
            // The first SpawnSub waits 0.5s after activation.
            delayTimer = DelayToExit;
            vfxRepeatCount = 0;
            state = State.SpawnSub;
        }
    }
}
