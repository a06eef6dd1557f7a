/*
 * Lists the friends shown for a stage, each with a score, elixir flags and an elixir cooldown end
 * stored as a 64-bit tick count.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class StageFriendsDto
    {
        public List<Friend> Friends { get; set; }

        /// <summary>
        /// The constructor creates an empty list, so Friends is not null after construction unless
        /// it is reassigned.
        /// </summary>
        public StageFriendsDto() { Friends = new List<Friend>(); }

        public class Friend
        {
            public string PlayerId { get; set; }
            public string FacebookId { get; set; }
            public string FacebookProfilePictureId { get; set; }
            public string Name { get; set; }
            public int Score { get; set; }
            public bool CanReceiveElixir { get; set; }
            public bool CanStopFollowing { get; set; }
            public System.Int64 ElixirCooldownEndTicks { get; set; }
        }
    }
}
