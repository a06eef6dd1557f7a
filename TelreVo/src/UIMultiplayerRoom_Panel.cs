/*
 * A scrolling list of rooms built from MultiplayerManager.Instance.ConnectedPeers.
 * GetAllAvailableRoom clears the list and appends one entity per peer, and OnCreateEntity binds
 * each UIMultiplayerRoom_Item to the peer at the same index. When there are no peers, the no-room
 * text is shown instead. SearchRoom is a coroutine that keeps polling the same method behind an
 * animated dotted message until a room appears or the search time runs out.
 */
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;
using UnityEngine;

public class UIMultiplayerRoom_Panel : UIListDynamic
{
    private List<NetworkPlayer> hostList;
    /// <summary>
    /// Guards Init so that its first-time setup runs once until Clear resets it.
    /// </summary>
    private bool init;
    public UITextMeshShadow textTitle;
    public UITextMeshShadow textEmpty;
    public bool isSearching;
    public bool isEmpty;
    private int maxDot = 3;
    private float time = 0f;
    private int countDot = 0;
    private string searchMessage;

    public override void Awake()
    {
        base.Awake();
        Init();
    }

    public override void Init()
    {
        base.Init();
        if (!init)
        {
            init = true;
            isSearching = false;
            searchMessage = GameData.Instance.Localization.Get(eLocalizationId.MULTIPLAYER_SEARCHING_ROOM);
            GetAllAvailableRoom();
        }
    }

    public void GetAllAvailableRoom()
    {
        hostList = MultiplayerManager.Instance.ConnectedPeers;
        // Clear also sets init back to false, so after every rebuild Init is able to run its
        // first-time setup again.
        Clear();
		if(hostList.Count > 0) {
			isEmpty = false;
			time = 0;
			textTitle.SetText(eLocalizationId.MULTIPLAYER_ROOM_LIST);
            textEmpty.SetActive(false);
            for(int i=0; i<hostList.Count;i++)
                Append();
			
			gameObject.GetComponent<UIScrollView>()
				.RefreshView(false);

		} else {
			isEmpty = true;
            textEmpty.SetActive(true);
            textEmpty.SetText(GameData.Instance.Localization.Get(eLocalizationId.MULTIPLAYER_NO_ROOM_AVAILABLE));
		}
    }
    
    public IEnumerator SearchRoom()
    {
		isSearching = true;
        float duration = 0.2f;
        float totalSearchTime = 5f;
		// time grows only by Time.deltaTime once per pass, and the half-second waits are not
		// counted in it. With duration 0.2 and totalSearchTime 5, the loop stops once time reaches
		// 1.0. A found room sets isEmpty to false, which ends the loop early.
		while (isEmpty && (time/duration)<totalSearchTime)
        {
            time += Time.deltaTime;
			GetAllAvailableRoom();
            // Example: the base message gets ". " appended on each pass, so after three passes it
            // ends in ". . . "; countDot then wraps to 0, and the next pass starts again from the
            // plain localized text.
            if(countDot < maxDot){
				searchMessage += ". ";
                textEmpty.SetText(searchMessage);
                countDot = countDot+1;
                if(countDot>=maxDot){
                    countDot = 0;
                    searchMessage = GameData.Instance.Localization.Get(eLocalizationId.MULTIPLAYER_SEARCHING_ROOM);
                }
                if((time/duration)<totalSearchTime)
                    yield return new WaitForSeconds(0.5f);
                else
                    break;
            }
            yield return new WaitForEndOfFrame();
        }
        // After a timeout the flag is cleared and the final no-room text replaces the dotted one;
        // when a room was found, isSearching stays true.
        if(isEmpty){
            isSearching = false;
            time = 0;
            textEmpty.SetText(GameData.Instance.Localization.Get(eLocalizationId.MULTIPLAYER_NO_ROOM_AVAILABLE));
        }
    }

    public override void OnCreateEntity(UIEntity entity, int idx)
    {
        var i = entity as UIMultiplayerRoom_Item;
        // Indexes past hostList are skipped, so an entity with no matching peer is left as it is.
        if (i == null || idx >= hostList.Count)
            return;
        i.Initialize(hostList[idx]);
    }

    public override void OnRemoveEntity(UIEntity entity)
    {
        var i = entity as UIMultiplayerRoom_Item;
        if (i == null)
            return;
		i.OnRemove();
    }

    public void Refresh()
    {
        scrollView.RefreshView(false);
    }
    
    /// <summary>
    /// Hides the item's visuals before the base list removes it, the same cleanup that
    /// OnRemoveEntity does.
    /// </summary>
    public override bool Remove(UIEntity e)
    {
        var item = e as UIMultiplayerRoom_Item;
        if (item != null)
            item.OnRemove();
        
        return base.Remove(e);
    }

    public void RefreshView()
    {
        scrollView.RefreshView(true);
    }

    public override void Clear(){
        init = false;
        base.Clear();
    }
}
