/*
 * Holds a sort skill on the board and spends it when the player releases the block. Tick pulses
 * the block's scale while it waits. OnRelease cancels other skills, enters skill mode, activates
 * the skill at the block's hex and frees the block.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class ElementSortBlock : Block
    {
        float idleTime;
        float idleDuration = 0.5f;
        int scaleDir = 1;

        static readonly Vector3 idleMinScale = new Vector3(0.85f, 0.85f, 1);

        Skill skill;
        GameObject fxIdle;

        public ElementSortBlock()
            : base(BlockType.BTY_ELEMENT_SORT)
        {
        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            base.Initialize(id, props);

            IsMatchingEnabled = false;
            CanDetonate = false;
            skill = Stage.Current.CreateBlockSkill(eSkillId.COMM01_SORT, 20);
            Vector3 effectPos = Position;
            effectPos.z = effectPos.z + 1;
            fxIdle = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxFeverBombIdle, effectPos, cachedTransform, null);
        }

        public override void Tick(float dt)
        {
            // idleTime swings back and forth between 0 and idleDuration. For example, at 0.25 s
            // the scale is Lerp(0.85, 1, 0.5) = 0.925.
            idleTime += dt * scaleDir;
            if (idleTime >= idleDuration)
                scaleDir = -1;
            if (idleTime <= 0)
                scaleDir = 1;
            transform.localScale = Vector3.Lerp(idleMinScale, Vector3.one, Mathf.Clamp01(idleTime / idleDuration));

            base.Tick(dt);
        }

        public override void OnRelease()
        {
            // skill is set to null after activation, so any later release returns here and does
            // nothing.
            if (skill == null || skill.IsActive)
                return;

            Stage.Current.CancelAllSkills();

            SkillBar.EnterSkillMode();

            skill.Activate(3, HexUtils.WorldToHex(Position));
            skill = null;

            ObjectPool.Instance.ReleaseObject(fxIdle);

            Stage.Current.Board.FreeBlock(this);
        }
    }
}
