/*
 * A rescue bomb for multiplayer stages that rescues dead teammates after the normal bomb removal.
 * OnRemoved counts the dead hero blocks in the removed group by element and tags each with the
 * stage friend of that element. It then sends one heal action per dead friend, carrying that
 * friend's count. OnRemoved_ByStageFriendPic is a separate removal path: it gathers the friend
 * pictures under the group that need rescue, disables attacks on hero blocks and attaches the
 * gathered list to every block.
 */
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
    public class MultiplayerRescueBombBlock : BombBlock
    {
        public MultiplayerRescueBombBlock() : base(BlockType.BTY_RESCUE_BOMB)
        {
        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            base.Initialize(id, props);
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            base.OnRemoved(group, blockIndex, subBlockIndex);
            // Friends are indexed by element type, the same index used for friendRescueCnt and
            // heroBlock.ElementType().
            MultiplayerStageFriend[] multiBattleFriends = MultiplayerStageFriendController.Instance.GetStageFriendsByElementType();
            int[] friendRescueCnt = new int[(int)eElementTypeId.COUNT];

            // Example: two dead hero blocks of one element give that element a count of 2, and
            // both point at the same friend.
            for (int i = 0; i < group.blocks.Count; ++i)
            {
                Block block = group.blocks[i].block;
                if (block.Type == BlockType.BTY_HERO)
                {
                    HeroBlock heroBlock = (HeroBlock)block;
                    if (heroBlock.IsHeroDead)
                    {
                        friendRescueCnt[(int)heroBlock.ElementType()]++;
                        heroBlock.stageFriendRescueOnRemoved = multiBattleFriends[(int)heroBlock.ElementType()];
                    }
                }
            }

            for (int j = 0; j < friendRescueCnt.Length; j++)
            {
                // A heal is sent only when the element's friend exists, is dead and had at least
                // one dead hero block removed; the amount sent is that count.
                if (multiBattleFriends[j] != null && friendRescueCnt[j] > 0 && multiBattleFriends[j].IsDead)
                {
                    MultiplayerManager.Instance.SendActHealFriend(multiBattleFriends[j].Player.PlayerId, friendRescueCnt[j]);
                }
            }
        }

        public void OnRemoved_ByStageFriendPic(Group group, int blockIndex, int subBlockIndex)
        {
            // Calls BombBlock.OnRemoved directly, so the heal messages of the override above are
            // not sent on this path.
            base.OnRemoved(group, blockIndex, subBlockIndex);
            // Rescue End Check
            List<StageFriendPic> stageFriendPics = new List<StageFriendPic>();
            for (int i = 0; i < group.blocks.Count; ++i)
            {
                Block block = group.blocks[i].block;
                StageFriendPic friendPic = Stage.Current.GetMultiplayerFriendPicBySlot(block.Slot.hc.q, block.Slot.hc.r);
                // A picture counts when its player needs rescue, is not waiting to be collected
                // and is not the local player.
                if (friendPic != null && friendPic.NeedRescue && !friendPic.Player.WaitCollect &&
                    friendPic.Player.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId) == false)
                {
                    stageFriendPics.Add(friendPic);
                }
            }

            for (int i = 0; i < group.blocks.Count; ++i)
            {
                Block block = group.blocks[i].block;
                if (block.Type == BlockType.BTY_HERO)
                {
                    HeroBlock heroBlock = (HeroBlock)block;
                    heroBlock.EnableAttack = false;
                }

                // All blocks share one list instance; nothing is attached when no picture
                // qualified.
                if (stageFriendPics.Count > 0)
                {
                    block.friendRescueOnRemoved_ByStageFriendPic = stageFriendPics;
                }
            }
        }
    }
}
