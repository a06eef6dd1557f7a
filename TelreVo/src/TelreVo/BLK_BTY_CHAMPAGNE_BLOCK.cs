/*
 * Sets up a gimmick block whose bottle points along one of the hex directions and which, when
 * removed, spawns a champagne stage element aimed the same way. Initialize resolves the direction
 * and turns the bottle sprite to match, and OnRemoved reads that same stored direction back from
 * the props.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class BlockProps_BTY_CHAMPAGNE_BLOCK : BlockProperties
    {
        /// <summary>
        /// Range -1 to 5. A value of -1 asks for a random direction at initialize, and 0 to 5 pick
        /// a fixed one.
        /// </summary>
        [EditorInt("Direction", -1, 5)]
        public int HexDir { get; set; }
    }

    public class ChampagneBlock : Block
    {
        // Renderers of bottle and its cork
        public SpriteRenderer bottle;
        public SpriteRenderer cork;

        // Blow dir angle
        float angle;

        public ChampagneBlock()
            : base(BlockType.BTY_CHAMPAGNE_BLOCK)
        {
        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
	        props.isGimmick = true;

            // Pick a random direction when none is set
            var property = (BlockProps_BTY_CHAMPAGNE_BLOCK)props;
            // The chosen value is written back into props, so OnRemoved later sends the element in
            // the same direction the bottle shows.
            if (property.HexDir < 0)
                property.HexDir = Stage.Current.Rand.RangeInt(0, 6);

            base.Initialize(id, props);

            IsMatchingEnabled = true;
            CanBeTakenByMonster = false;

            // Each step is 60 degrees, negated and offset by one: HexDir 0 gives -60 and HexDir 2
            // gives -180.
            angle = 60f * (-property.HexDir - 1);
            bottle.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            base.OnRemoved(group, blockIndex, subBlockIndex);

            // Spawn bottle
            var champagneProperty = (BlockProps_BTY_CHAMPAGNE_BLOCK)Props;
            StageChampagneElement.Create(this.Slot.Position, champagneProperty.HexDir, bottle.sprite, cork.sprite);

            Stage.Current.AddGimmickScore(eGimmickId.BTY_GMK_CHAMPAGNE_BLOCK);
            
            AudioUtils.FireCustomEvent("ChampagnePop00");
            AudioUtils.FireCustomEvent("ChampagnePop01");
        }

    } // class ChampagneBlock


} // namespace TelreVo
