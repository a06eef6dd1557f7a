/*
 * An invisible placeholder of type NULL that cannot match, detonate or be taken by a monster. It
 * ignores touches and passes crack display on to its connectors.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class EmptyBlock : Block
    {
        public EmptyBlock()
            :base(BlockType.NULL)
        {
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            base.Initialize(id, props);
            CanBeTakenByMonster = false;
            IsMatchingEnabled = false;
            CanDetonate = false;
            sprite.enabled = false;
        }

        public override void ShowCrack(bool show)
        {
            // show Crack for connectors
            base.ShowCrack(show);
            // Null entries in Connectors are skipped.
            for(int i = 0; i < Connectors.Count; ++i)
            {
                var connector = Connectors[i];
                if(connector!=null)
                    connector.ShowCrack(show);
            }
        }

        public override void OnTouch()
        {
            // do nothing
        }
    }
}
