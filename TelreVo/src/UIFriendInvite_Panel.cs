using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Net;
using System.Collections.Generic;
using UnityEngine;

public class UIFriendInvite_Panel : UIListDynamic
{
    #region Properties
	private GetInboxResponseDto inbox;
	private bool init;
    #endregion

    #region Unity Events
    public override void Awake()
    {
        base.Awake();

        Init ();
    }
    #endregion

    #region Operations
	public override void Init ()
	{
		base.Init();

        if (!init)
        {
			init = true;
        }
	}

    /// <summary>
    /// Entities come through the list base class; nothing here creates items.
    /// </summary>
    public void FetchFriends()
    {

    }

	public override void OnCreateEntity (UIEntity entity, int idx)
	{
	}

    public void Refresh()
    {

        scrollView.RefreshView();
    }

    public override bool Remove(UIEntity e)
    {
        // For inbox-item entities, the message is dropped from the cached inbox (when one is held)
        // before the entity is removed.
        UIInbox_Item item = e as UIInbox_Item;

        if (item != null && inbox != null)
            inbox.Messages.Remove(item.Message);

        return base.Remove(e);
    }

    #endregion
}
