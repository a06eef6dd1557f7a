using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;
using Object = UnityEngine.Object;

namespace TelreVo
{
    /// <summary>
    /// This class deals with the 'Zap All Wind' power-up
    /// </summary>
    public class Skill_SPP_ELEMENT_THE_LIGHT_TWO : Skill
    {
        // Countdown of how many matches left before exiting skill
        private int count;
        private int rank;
        private float delayToExit;
        private bool allowConvert;
        private GameObject blockMarkVfx;
        private BlocksOutline groupOutline;
        private List<Block> affectedBlocks = new List<Block>();

        public Skill_SPP_ELEMENT_THE_LIGHT_TWO(SkillProperties props, int level)
            : base(props, level)
        {
            // The outline stays hidden until Activate enables it.
            groupOutline = new BlocksOutline();
            groupOutline.SetAdditiveScale(0.98f);
            groupOutline.SetWidth(15.0f);
            groupOutline.Enable(false);
        }

        private void OnBoardIdle()
        {
            allowConvert = true;
        }

        /// <summary>
        /// Func for when a match is made, counts down the matches left before the skill exits.
        /// </summary>
        /// <param name="groups"></param>
        private void OnMatchGroupsJet(List<Group> groups)
        {
            // Counts down once per match event. At zero, a short delay runs before deactivation.
            count--;
            UpdateHint(rank, new object[] { count });
            if (count <= 0)
            {
                delayToExit = 0.5f;
            }
        }

        private bool OnGroupRemoved(Group group)
        {
            groupOutline.Enable(false);
            return true;
        }

        private void AftermathReset()
        {
            for (var i = 0; i < affectedBlocks.Count; ++i)
            {
                if (affectedBlocks[i] == null)
                {
                    continue;
                }

                // Id2 is the shown identity. Setting it back to Id reverts the conversion.
                affectedBlocks[i].Id2 = affectedBlocks[i].Id;
            }
            affectedBlocks.Clear();
            groupOutline.Enable(false);
        }

        public override void Tick(float dt)
        {
            base.Tick(dt);

            // While exiting, no reconversion or connection clearing takes place.
            if (delayToExit > 0.0f)
            {
                delayToExit -= dt;
                if (delayToExit <= 0.0f)
                {
                    Deactivate();
                }
                return;
            }

            // Board has idled, we can now convert the blocks again.
            if (allowConvert && Stage.Current.State == StageState.Play)
            {
                // Conversion is redone only after the board reports idle and play is running, so
                // newly dropped blocks are picked up.
                allowConvert = false;
                ConvertBlockToLight();
                groupOutline.Enable(true);
            }

            // Ensure block are not connected to ensure the cross does not 
            // overlap the silver sheen.
            for (var i = 0; i < affectedBlocks.Count; ++i)
            {
                if (affectedBlocks[i].IsConnected)
                {
                    affectedBlocks[i].SetConnections((int)eHexDirection.NONE);
                }
            }
        }

        public override void Activate(int rank, HexCoord lastBlockHc)
        {
            // Guards against a second activation, which would subscribe the handlers twice.
            if (IsActive)
            {
                return;
            }

            base.Activate(rank, lastBlockHc);

            this.rank = rank;
            count = GetParam(rank, 0).GetInt();
            UpdateHint(rank, new object[] { count });

            // When skill is active we convert the affected blocks so the player
            // doesn't have to convert them himself.
            ConvertBlockToLight();

            // Input and falling stay on so the player can keep matching while the skill counts
            // matches.
            Stage.Current.Board.InputEnabled = true;
            Stage.Current.Board.BlockFallingEnabled = true;
            Stage.Current.Board.BlockDropVelocity = 5500f;
            Hud.Instance.darkField.gameObject.SetActive(false);
            delayToExit = 0.0f;
            groupOutline.Enable(true);

            // Need to check for when groups are made so we can perform the required aftermath
            Stage.Current.Board.MatchGroupsJetEvent += OnMatchGroupsJet;
            Stage.Current.Board.GroupRemovedEvent += OnGroupRemoved;
            Stage.Current.Logic.BoardIdleEvent += OnBoardIdle;
        }

        protected override void Deactivate()
        {
            // Unsubscribes before the reset so no handler runs against a cleared skill.
            Stage.Current.Board.MatchGroupsJetEvent -= OnMatchGroupsJet;
            Stage.Current.Board.GroupRemovedEvent -= OnGroupRemoved;
            Stage.Current.Logic.BoardIdleEvent -= OnBoardIdle;

            AftermathReset();

            base.Deactivate();
        }

        /// <summary>
        /// Outline the affected blocks on board and show them all as syringe blocks.
        /// </summary>
        private void ConvertBlockToLight()
        {
            // Restores the previous set first so blocks that moved or disappeared revert, and the
            // list is not duplicated.
            AftermathReset();
            foreach (var slot in Stage.Current.Board.Slots)
            {
                if (null == slot || slot.isLocked || null == slot.block || slot.block.Type != BlockType.BTY_HERO)
                {
                    continue;
                }
                
                // Syringes are outlined too, but only tang blocks need relabeling to syringe.
                if (slot.block.Id == BlockId.BBS_WATER || slot.block.Id == BlockId.BBS_LIGHT)
                {
                    affectedBlocks.Add(slot.block);
                }

                if (slot.block.Id == BlockId.BBS_WATER)
                {
                    slot.block.Id2 = BlockId.BBS_LIGHT;
                }
            }

            groupOutline.SetPoints(affectedBlocks, Color.white);
            groupOutline.Draw();
        }
    }
}
