/*
 * Enums for processor commands, inbox message states and the status codes that responses carry.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
    public enum ProcessorCommand
    {
        Run = 0,
        StopForPlayerReset = 1,
        ResetLeaderboards = 2,
    }

    public enum InboxMessageStatus
    {
        NULL,
        New,
        Unread,
        Read
    }

    /// <summary>
    /// The members have no explicit values, so PlayerStateIsLocked is 0 and Success is 18. An unset
    /// status field therefore reads as PlayerStateIsLocked. Inserting a member anywhere but the end
    /// shifts every later value.
    /// </summary>
    public enum OperationStatus
    {
        PlayerStateIsLocked,
        PlayerStateIsLockedByOwner,
        FailedToGetPlayer,
        FailedToProcessCommands,
        FailedInvalidState,
        FailedWasInvitedBefore,
        ReAuth,
        NewFbAccount,
        SwapFbAccount,
        GCFound,
        GCNotFound,
        Continue,
        Failure,
        PlayerStateIsImmunityLocked,
        NotAvailable,
        FailedToUpdateState,
        CampaignNotActive,
        LunchboxModified,
        Success,
    }
}
