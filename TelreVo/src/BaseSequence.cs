/*
 * Concrete sequence steps that each drive one piece of scripted world presentation: a countdown,
 * waiting on GUI panels, an area map transition, a submarine rise or dive, a goo fill sweep, and a
 * campaign popup. Each one reports that it has finished by setting IsDone. Some finish inside
 * Tick, which is polled every frame, and others finish from an event callback that StartSequence
 * subscribes. StartSequence prepares the step, then Tick runs each frame until IsDone becomes
 * true.
 */
using UnityEngine;
using TelreVo.Game.Shared;
using TelreVo;

public class TimerSequence : BaseSequence
{
	public float Timer;

	public TimerSequence()
	{

	}

	public override void Tick(float dt)
	{
		// Counts down by frame time, and zero counts as done; e.g. Timer 1.0 with dt 0.25 finishes
		// on the fourth tick.
		Timer -= dt;
		if (Timer <= 0f)
			IsDone = true;
	}
}

public class GUIOpenSequence : BaseSequence
{
	public eGUI_Id				gui_id;

	public bool					VerifyGUIOpen;
	protected bool				isOpen;
	public bool					WaitForWaitScreenToClose = true;

	public GUIOpenSequence(eGUI_Id guiId = eGUI_Id.GUI_NULL)
	{
		gui_id = guiId;
	}

	public override void Tick(float dt)
	{
		if (IsDone)
			return;

		// While a wait screen is in the GUI stack the sequence stalls. Once the screen is gone,
		// OpenAction runs and the flag is cleared, so later ticks skip this block.
		if (WaitForWaitScreenToClose)
		{
			// CHECK IF WAIT SCREEN EXISTS
			var waitScreen = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_WAIT);
			if (waitScreen != null)
			{
				return;
			}
			else // IT COULD HAVE CLOSED ALREADY
			{
				if (OpenAction != null)
					OpenAction();

				WaitForWaitScreenToClose = false;
			}
		}



		// With VerifyGUIOpen, the sequence first waits for gui_id to appear in the stack and only
		// then waits for every panel to close. Without it, the sequence completes as soon as no
		// panel is open, which can happen on its first tick.
		if (VerifyGUIOpen)
		{
			if (!isOpen)
				isOpen = GuiManager.Instance.GetPanelInStack(gui_id) != null;
			else
				IsDone = !GuiManager.Instance.HasPanelOpen();
		}
		else
			IsDone = !GuiManager.Instance.HasPanelOpen();
	}
}

public class StartStageOpen : GUIOpenSequence
{
	public eStageId StageId;

	public StartStageOpen()
		: base(eGUI_Id.GUI_NULL)
	{
		// EMPTY
	}

	public override void StartSequence()
	{
		// These fields are set here rather than in the constructor, so values assigned after
		// construction are overwritten. isOpen is reset so the verify phase starts from scratch.
		gui_id = eGUI_Id.GUI_START_STAGE;
		VerifyGUIOpen = true;
		World.Instance.OpenUIStartStage(StageId);
		isOpen = false;
	}
}

public class AreaTransitionSequence : BaseSequence
{
	public eAreaId nextAreaId;

	public eStageId stageId;
	public eStageId nextStageId;

	UIAreaMap areaMap;
	eEventAreaId eventId;
	UIAreaMap nextAreaMap;
	eEventAreaId nextEventId;

	public AreaTransitionSequence()
	{

	}

	public override void StartSequence()
	{
		// The map being left is taken to be the enum value just before nextAreaId.
		eAreaId areaId = nextAreaId - 1;
		areaMap = World.Instance.areaManager.GetAreaMap(areaId.ToString());
		nextAreaMap = World.Instance.areaManager.GetAreaMap(nextAreaId.ToString());
		eventId = PlayerHelper.GetEventAreaFromInner(stageId, GameData.Instance.ProgressionData);
		nextEventId = PlayerHelper.GetEventAreaFromInner(nextStageId, GameData.Instance.ProgressionData);

		// Removing the handler before adding it keeps it from being subscribed twice if
		// StartSequence runs again on the same instance.
		areaMap.AreaTransitionEndedEvent -= OnAreaTransitionEnded;
		areaMap.AreaTransitionEndedEvent += OnAreaTransitionEnded;
		areaMap.StartAreaTransition(eventId, nextAreaMap, nextEventId);
	}

	/// <summary>
	/// Completion is set here from the map's event rather than by polling in Tick, and the handler
	/// unsubscribes itself.
	/// </summary>
	void OnAreaTransitionEnded()
	{
		IsDone = true;
		areaMap.AreaTransitionEndedEvent -= OnAreaTransitionEnded;
	}
}

public class SubmarineSequence : BaseSequence
{
	public eStageId stageId;

	public bool isRising;
	UIStageButton stageBtn;
	UISubmarine submarineMove;

	public SubmarineSequence()
	{

	}

	public override void StartSequence()
	{
		stageBtn = World.Instance.GetStageButton(stageId.ToString());
		stageBtn.SetActive(true);
		var submarineComp = stageBtn.GetComponentsInChildren<UISubmarine>();
		// With no submarine child there is nothing to animate, so the sequence completes at once
		// and Tick returns early.
		if (submarineComp == null || submarineComp.Length == 0)
		{
			IsDone = true;
			return;
		}

		submarineMove = submarineComp[0];
		if (isRising)
			submarineMove.Rise();
		else
			submarineMove.Dive();
	}

	public override void Tick(float dt)
	{
		if (IsDone)
			return;

		if (submarineMove.isDone)
		{
			// The bonus stage becomes active after a rise and inactive after a dive.
			stageBtn.SetBonusStageActive(isRising);
			IsDone = true;
		}

	}
}

public class FillGooSequence : BaseSequence
{
	public float start;
	public float distance;
	public eAreaId areaId;
	protected float currentDistance;
	/// <summary>
	/// Speed is negative, so the fill sweeps toward lower x. Completion therefore compares the
	/// absolute distance travelled.
	/// </summary>
	public float	speed = -800f;
	public float	radius = 260f;

	public FillGooSequence()
		: base()
	{

	}

	public override void StartSequence()
	{
		AudioUtils.FireCustomEvent("GooFill");
		currentDistance = 0f;
	}

	public override void Tick(float dt)
	{
		currentDistance += speed * dt;
		Singleton<GooManager>.Instance.GetArea(areaId).FillGooAlongX(start + currentDistance, radius);
		// E.g. with speed -800 and distance 400, currentDistance is -400 after 0.5 s, which is not
		// yet greater than 400, so the following tick ends the sequence.
		if (Mathf.Abs(currentDistance) > distance)
			IsDone = true;
	}
}

public class CampaignSequence : BaseSequence
{
	public CampaignSequence()
	{
		// Empty
	}

	public override void StartSequence()
	{
		if (IsDone)
			return;
		// A wait panel is opened while the campaign is shown. The completion handler only
		// unsubscribes and sets IsDone.
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL);
		CampaignManager.instance.CampaignComplete += OnCampaignComplete;
		CampaignManager.instance.ShowOngoingCampaignOnce();
	}

	void OnCampaignComplete()
	{
		CampaignManager.instance.CampaignComplete -= OnCampaignComplete;
		IsDone = true;
	}
}
