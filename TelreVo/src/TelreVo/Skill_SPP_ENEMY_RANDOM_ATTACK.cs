/*
 * Boosts attack damage for a number of group removals. Activate sets the stage's skill damage
 * modifier from rank parameters, shows rank-dependent screen-edge visuals, and reopens input and
 * block falling. The constructor subscribes OnGroupRemoved for the whole life of the instance, and
 * Shutdown removes it. While the skill is active, that handler plays a target visual on each
 * removed group's targets and counts removals. After count removals, Tick waits half a second,
 * resets the modifier to 1, removes the border visual and deactivates.
 */
using TelreVo.Game.Shared;
using System;
using UnityEngine;
using Random = UnityEngine.Random;


namespace TelreVo
{
    // SPP_ENEMY_RANDOM_ATTACK (FoodSpider)
    public class Skill_SPP_ENEMY_RANDOM_ATTACK : Skill
    {
        int count;

        int completeCount = 0;
        int rank;

        float delayToExit;

        public Skill_SPP_ENEMY_RANDOM_ATTACK(SkillProperties props, int level)
            : base(props, level)
        {
            Stage.Current.Logic.GroupRemovedEvent += OnGroupRemoved;
        }

        public override void Shutdown()
        {
            base.Shutdown();
            Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
        }

        bool OnGroupRemoved(Group group)
        {
            // Returns false while inactive, and true once the removal has been counted.
            if (IsActive == false)
                return false;

            for (int i = 0; i < group.Targets.Count; ++i)
            {
                // move to front
                var vfx = PlayTargetVisual(rank, group.Targets[i]);
                // Pulls each target visual toward the camera by the skill depth offset, so it
                // draws in front.
                vfx.transform.position -= Vector3.forward * UIDepthDefinition.SkillScreenVfx;
            }

            ++completeCount;
            if (completeCount >= count)
                delayToExit = 0.5f;

            return true;
        }

        public override void Tick(float dt)
        {
            base.Tick(dt);

            if (delayToExit > 0)
            {
                delayToExit -= dt;
                if (delayToExit <= 0)
                {
                    Stage.Current.Logic.AttackDamageModifierBySkill = 1;
                    RemoveScreenBorderVisual();
                    Deactivate();
                }

                return;
            }
        }

        public override void Activate(int rank, HexCoord lastBlockHc)
        {
            // Ignores activation while already active, so counters and the modifier are not reset
            // mid-skill.
            if (IsActive)
                return;

            base.Activate(rank, lastBlockHc);

            this.rank = rank;

            count = GetParam(rank, 0).GetInt();
            // The modifier is read as an integer and stays in effect until the exit step in Tick.
            Stage.Current.Logic.AttackDamageModifierBySkill = GetParam(rank, 1).GetInt();

            switch (rank)
            {
                case 1:
                    PlayScreenSideVisual(rank, 30, -90, new Anchor[] { Anchor.BotCenter });
                    break;

                case 2:
                    PlayScreenSideVisual(rank, 30, -90, new Anchor[] { Anchor.MidLeft, Anchor.MidRight });
                    break;

                case 3:
                    PlayScreenSideVisual(rank, 30, -90, new Anchor[] { Anchor.BotCenter, Anchor.TopCenter, Anchor.MidLeft, Anchor.MidRight });
                    break;
            }

            Vector3 halfArrowOffset = Vector3.zero;
            Vector3 vpSize = Vector3.zero;
            // Ranks 1 and 2 shift the extra screen visuals vertically by a third or two thirds of
            // the screen-top world y, measured from the skill camera base; rank 3 adds no offset.
            switch (rank)
            {
                case 1:
                    vpSize = Hud.Instance.camera2d.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
                    halfArrowOffset.y = vpSize.y / 3f - 1000; // 1000f skill camera base position
                    break;

                case 2:
                    vpSize = Hud.Instance.camera2d.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
                    halfArrowOffset.y = vpSize.y * 2 / 3f - 1000; // 1000f skill camera base position
                    break;
            }

            for (int i = 0; i < extraScreenVfx.Count; ++i)
            {
                extraScreenVfx[i].transform.position += halfArrowOffset;
            }

            Stage.Current.Board.InputEnabled = true;

            Stage.Current.Board.BlockFallingEnabled = true;
            Stage.Current.Board.BlockDropVelocity = 5500;
            Hud.Instance.darkField.gameObject.SetActive(false);

            completeCount = 0;
            delayToExit = 0;
        }
    }
}
