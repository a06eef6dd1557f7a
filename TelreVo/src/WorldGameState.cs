/*
 * Game state for the world map. Preload sets single-player and initializes the world. OnFocus
 * re-enables input and screen sleep, starts the map music and notifications, and starts the
 * sequence manager. Update steps once through a connection check, main character selection and
 * world setup, optionally clears sequences for a tutorial, and from then on passes each frame to
 * the sequence manager. The world is ticked every frame in every state.
 */
using System;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using UnityEngine;

public class WorldGameState : GameState
{
	private State state;
	
	public override void Preload ()
	{
		World.IsMultiplayer = false;
		World.Instance.Initialize();
		GuiManager.Instance.RemoveSelectionMask(World.Instance.worldCamera.cullingMask);
		state = WorldGameState.State.EventReveal;
	}

	public override void OnFocus ()
	{
		base.OnFocus();

		TelreVo.InputManager input = TelreVo.InputManager.Instance;
		if (input != null) TelreVo.InputManager.Instance.Enabled = true;
		
		// Screen sleep is turned back on only if it was set to never sleep.
		if (Screen.sleepTimeout == SleepTimeout.NeverSleep)
		{
			GuiManager.Instance.EnableScreenSleep = true;
		}
		
		// The player id tag is sent once, guarded by the hasRegisteredPushNotification flag.
		if (!GameData.Instance.hasRegisteredPushNotification) 
		{
			GameData.Instance.hasRegisteredPushNotification = true;
			Pushwoosh.Instance.SetStringTag( "playerId", Player.Instance.UserState.Dto.Id);
		}
		
		// If the main map playlist is already active, only the track sequence is queued. Otherwise
		// the playlist is switched first.
		if (AudioUtils.OnlyPlaylistController.PlaylistName == "bgm.of.full.course.main") 
		{
			AudioUtils.PlayInSequence(false, new string[] {"BGM_MAP_DEFAULT_00"});
		} else
		{
			AudioUtils.PlayNewSequence("bgm.of.full.course.main", new string[] {"BGM_MAP_DEFAULT_00"});
		}
		RefreshLocalNotifications();
		AudioUtils.OnlyPlaylistController.PlaylistVolume = 1f;
		AudioUtils.PlaylistAutoAdvance(true);
		WorldHud.Refresh();
		GuiManager.Instance.RefreshCache();
		SequenceManager.Instance.StartSequence();
		Notifier.AddLocalMaintenanceNotification();
	}
	
	public override void Update (float deltaT)
	{
		switch (state)
		{
		case State.EventReveal:
			GuiManager.Instance.AddSelectionMask(World.Instance.worldCamera.cullingMask);
			// Offline players go to the retry state unless they chose to stay offline and already
			// have a main character. The state advances either way.
			if (Connection.Instance.Status != Connection.eStage.online)
			{
				if (!PlayerPreference.HasKey(PlayerPreference.ePreferences.stayoffline) || !Player.Instance.UserState.HasSelectedMainCharacter())
				{
					GameStateManager.Instance.SetOfflineRetryGameState(null, null);
				}
			}
			state = State.CharacterSelection;
			break;
		case State.CharacterSelection:
			if (!Player.Instance.UserState.HasSelectedMainCharacter())
			{
				if (GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_CHARACTER_SELECTION) == null)
				{
					// Opens the selection panel only if it is not already open. The panel's
					// selection callback moves the state to WaitForSetup.
					GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_CHARACTER_SELECTION, eGUI_Control.GUI_NORMAL, (UIPanel panel) => {
						((UICharSelect)panel).OnCharacterSelected += () =>
						{
							World.Instance.HandleOnCharacterSelected();
							state = State.WaitForSetup;
						};
					});
				}
			}
			else
			{
				state = State.WaitForSetup;
			}
			break;
		case State.WaitForSetup:
			if (!World.Instance.waitForSetup)
			{
				state = State.Tutorial;
			}
			break;
		case State.Tutorial:
			// When the tutorial check returns true, queued sequences are cleared before normal
			// updates begin.
			if (TutorialController.CheckTutorial("ABS_AREA01_00"))
			{
				SequenceManager.Instance.Clear();
			}
			state = State.Normal;
			break;
		case State.Normal:
			SequenceManager.Instance.OnUpdate(deltaT);
			break;
		}
		World.Instance.Tick(deltaT);
	}

	public override void OnApplicationDidBecomeActive (string param, out bool cancelReboot)
	{
		Notifier.Clear();

		// Reboot is always cancelled.
		cancelReboot = true;

		if (LostFocusTicks < 0)
		{
			return;
		}
	}

	/// <summary>
	/// UTC ticks from when the app last resigned active, or -1 before that happens.
	/// </summary>
	long LostFocusTicks = -1;

	void RefreshLocalNotifications()
	{
		Notifier.RefreshAllLocalNotifications(Player.Instance.UserState.Dto);
	}

	public override void OnApplicationWillResignActive (string param)
	{
		base.OnApplicationWillResignActive (param);
		Notifier.Update();
		Debug.Log("[WorldGameState] Log lost focus ticks");
		LostFocusTicks = DateTime.UtcNow.Ticks;
	}

	public override void OnDestroy ()
	{
		SequenceManager.Instance.Clear();
	}

	/// <summary>
	/// Update walks these in a different order from the declaration: EventReveal,
	/// CharacterSelection, WaitForSetup, Tutorial, Normal.
	/// </summary>
	enum State
	{
		EventReveal,
		CharacterSelection,
		Tutorial,
		Normal,
		WaitForSetup,
	}
}
