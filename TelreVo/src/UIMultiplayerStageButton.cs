/*
 * A planet button on the multiplayer map. A tap on the main planet asks for nearby permission;
 * once it is granted, the rocket lands, elixir is consumed and the multiplayer lobby opens for
 * StageId. Taps on the other planets only set World.moveState. While the lobby flow runs, the
 * click handler is removed and the stage buttons are disabled, and both are restored at the end.
 */
using System.Collections;
using TelreVo.Game;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class UIMultiplayerStageButton : UIButton
{
	public eStageId StageId;
    public Animation OnClickAnimation;
    public bool isOpenNew = false;
	public SpriteRenderer monsterIcon;
	public ePlanetLocation planetLocation;
	
	public enum ePlanetLocation { LOC_MAIN, LOC_NEXT, LOC_NEXT2, LOC_PREV, LOC_PREV2, LOC_COUNT }
	
    public override void Start()
    {
        base.Start();
        // A button with no stage never gets the click handler.
        if(StageId == eStageId.NULL) return;

        AddUniqueEventHandler(OnClickShowStartStage);
    }

    public virtual void OnClickShowStartStage(UIButton src)
    {
        if(planetLocation == ePlanetLocation.LOC_MAIN){
			MultiplayerManager.Instance.MultiplayerPopupNearbyPermission(OnNearbyPermissionOk, OnNearbyPermissionCancel);
		}
		else if(planetLocation == ePlanetLocation.LOC_NEXT ||
		        planetLocation == ePlanetLocation.LOC_NEXT2){
			// LOC_NEXT and LOC_NEXT2 set 1; LOC_PREV, LOC_PREV2 and LOC_COUNT fall through to -1.
			World.moveState = 1;
		}
		else{
			World.moveState = -1;
		}
    }
    
    
    void OnNearbyPermissionOk()
    {
		StartGoToLobby();
    }
    
    void OnNearbyPermissionCancel()
    {
    }
    
    /// <summary>
    /// This is how this world merges Multiplayer Game flow
    /// with the normal game's World flow 
    /// </summary>
    public void StartGoToLobby()
    {
        // Removing the handler and disabling the stage buttons keeps further taps from starting a
        // second lobby flow.
        RemoveEventHandler(OnClickShowStartStage);
        var world = MultiplayerWorld.GetInstance();
        world.SetStageButtonsActive(false);
        StartCoroutine(CoOpenPanel());
    }

    private IEnumerator CoOpenPanel(){

        var world = (MultiplayerWorld)World.Instance;
        world.rocket.Stop();
        world.rocket.Play("MPRocketLand");
        // Waits for the landing animation to finish before any elixir is consumed.
        while(world.rocket.isPlaying){
            yield return new WaitForEndOfFrame();
        }
        // The total is read before ConsumeElixir runs, so the lobby opens if the player had elixir
        // at the start, even if none remains afterwards.
        var totalElixir = PlayerHelper.GetTotalElixir(Player.Instance.UserState.Dto);
        yield return StartCoroutine(WorldHud.Instance.elixirGroup.ConsumeElixir(transform.position));
		MultiplayerManager.Instance.StopMultiplayerMapMusic();
        world.rocket.Play("MPRocketIdle");

        if(totalElixir > 0)
        {
			GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MULTIPLAYER_LOBBY, 
				eGUI_Control.GUI_NORMAL, p =>
					{
						var mpPanel = p as UIMultiplayerLobby;
						if (mpPanel != null)
							mpPanel.Initialize((int) StageId);
					});
        }
        // The handler and the stage buttons come back whether or not the lobby was opened.
        AddUniqueEventHandler(OnClickShowStartStage);
        MultiplayerWorld.GetInstance().SetStageButtonsActive(true);
    }
}
