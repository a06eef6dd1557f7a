/*
 * Reports whether the review was accepted through one boolean.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class SendReviewInviteChecked
    {
        public bool acceptedReview { get; set; }
    }
}
