/*
 * Moves the world camera to the map node that will receive a stamp reward, then animates the
 * reward flying into that node, reusing CameraMoveSequence's movement. StartSequence finds the
 * target: a sealed hero node for character rewards, otherwise the first compatible stamp reward
 * node. It then sets the camera path from the current position to that target. Tick is a state
 * machine: the camera move runs first, then it waits for the stamp panel to report done. With no
 * reward it closes the panel; with a reward it spawns a flying item whose callback unlocks the
 * node and closes the panel, while Wait moves the panel off screen.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;
using System.Collections.Generic;

public class StampRewardUnveilSequence : CameraMoveSequence
{
	public UIStampRewardButton rewardNode;

	public Vector3	spawnStartPosition;

	public int newlyAcquiredCount;

	private enum eState
	{
		OpenPanel,
		MoveCamera,
		SpawnReward,
		ClosePanelNoReward,
		Wait,
	}

	private eState state = eState.Wait;

	public UIStamp panel;

	private bool hasReward = false;

	private UISealedHeroButton sealedHeroNode = null;

	private Transform targetNode = null;

	public StampRewardUnveilSequence()
	{

	}

	public override void StartSequence()
	{
		base.StartSequence();

		int currentVol = panel.GetVolume();
		List<StampItemProperty> filteredStamp = PlayerHelper.GetFilteredStampDataByVolume(currentVol, GameData.Instance.StampData, eItemTypeId.Character);
		UIAreaMap map = World.Instance.areaManager.GetAreaMap(currentVol);
		// Returns before any camera path or state is set.
		if (map == null)
			return;

		if (panel.currentReward != null)
		{
			if (panel.currentReward.rewardTypeId == eItemTypeId.Character)
			{
				// A character reward is targeted only if its id is among the volume's character
				// stamp entries.
				for (int i = 0; i < filteredStamp.Count; ++i)
				{
					if (panel.currentReward.rewardId == filteredStamp[i].rewardId)
					{
						sealedHeroNode = map.GetSealedHeroNode(panel.currentReward.rewardId);
						targetNode = sealedHeroNode.transform;
						break;
					}
				}
			}
			else
			{
				// Non-character rewards go to the first node whose IsCompatiable accepts the
				// reward type.
				for (int i = 0; i < map.stampRewardNodes.Length; ++i)
				{
					if (map.stampRewardNodes[i].IsCompatiable(panel.currentReward.rewardTypeId))
					{
						rewardNode = map.stampRewardNodes[i];
						targetNode = rewardNode.transform;
						break;
					}
				}
			}
		}

		Vector3 camPos = World.Instance.worldCamera.transform.position;
		// Only x and y follow the camera; the z of both positions is left as it was.
		StartPosition.x = EndPosition.x = camPos.x;
		StartPosition.y = EndPosition.y = camPos.y;

		// Only free diamonds, both kinds of gacha ticket, and characters count as rewards that fly
		// to a node. Any other type gives a camera path of zero length.
		hasReward = panel.currentReward != null && (panel.currentReward.rewardTypeId == eItemTypeId.DiamondFree || panel.currentReward.rewardTypeId == eItemTypeId.HeroGachaTicket || panel.currentReward.rewardTypeId == eItemTypeId.MonsterGachaTicket || panel.currentReward.rewardTypeId == eItemTypeId.Character);
		if (hasReward)
		{
			EndPosition.x = targetNode.position.x;
			EndPosition.y = targetNode.position.y;
		}
		else
		{
			EndPosition = StartPosition;
		}

		Dir = EndPosition - StartPosition;
		Distance = Dir.magnitude;
		Dir.Normalize();

		// Speed is at least 5200 and rises to Distance when that is larger; e.g. a 3000-unit move
		// uses 5200, while an 8000-unit move uses 8000.
		Speed = Mathf.Max(Distance, 5200f); // 260f * 20f

		state = eState.OpenPanel;

		// The reward is taken off the node now and given back through AddReward when the flying
		// item lands.
		if (rewardNode != null && hasReward)
			rewardNode.RemoveReward(panel.currentReward.rewardId);
	}

	public override void Tick(float dt)
	{
		switch (state)
		{
			case eState.OpenPanel:
			case eState.MoveCamera:
				base.Tick(dt);
				// The base class's completion is intercepted here: IsDone is reset so the sequence
				// carries on into the next state.
				if (IsDone)
				{
					IsDone = false;

					if (hasReward)
						state = eState.SpawnReward;
					else
						state = eState.ClosePanelNoReward;
				}
				else
				{
					// Skipping sets the camera distance to its end value, so the base move
					// finishes on a following tick.
					if (panel.skipAnimation)
						CurrentDistance = Distance;
				}
				break;

			case eState.ClosePanelNoReward:
				if (panel.isDone){
					GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_STAMP, eGUI_Control.GUI_NORMAL);
					IsDone = true;
				}
				break;

			case eState.SpawnReward:
				if (panel.isDone)
				{
					// A tiny positive value makes Wait hide the panel on its first tick when the
					// animation is skipped.
					timerToHide = panel.skipAnimation ? 0.00001f : 0.5f; // hide next time

					// Both the start point and the final waypoint sit 10 units toward negative z.
					Vector3 startPos = panel.newRewardNode.transform.position + Vector3.forward * -10;
					GameObject prefab = null;
					StampItemProperty rewardProp = panel.currentReward;
					// Currency and ticket rewards use the diamond prefab, whose sprite is then
					// swapped for the ticket textures; characters use the star prefab.
					if (rewardProp.rewardTypeId == eItemTypeId.DiamondFree || rewardProp.rewardTypeId == eItemTypeId.HeroGachaTicket || rewardProp.rewardTypeId == eItemTypeId.MonsterGachaTicket)
					{
						prefab = Resources.Load("UI/World/FlyingDiamond") as GameObject;	
					}
					else
					{
						prefab = Resources.Load("UI/World/FlyingStar") as GameObject;
					}

					WorldElement star = World.Instance.AddWorldElement(prefab, startPos);

					switch(panel.currentReward.rewardTypeId)
					{
					case eItemTypeId.HeroGachaTicket:
						star.elementVisual.GetComponent<ex3DSprite>().textureInfo = panel.newRewardNode.heroTicket;
						break;

					case eItemTypeId.MonsterGachaTicket:
						star.elementVisual.GetComponent<ex3DSprite>().textureInfo = panel.newRewardNode.monsterTicket;
						break;
					}

					// The target's world position is projected to the screen with the world
					// camera, then back into the 2D HUD camera's space.
					Vector3 targetPostionScreenSpace = World.Instance.worldCamera.WorldToScreenPoint(targetNode.position);
					targetPostionScreenSpace = WorldHud.Instance.camera2d.ScreenToWorldPoint(targetPostionScreenSpace);

					Vector3[] waypoints = new Vector3[5]{
						startPos,
						startPos + Vector3.up * 150f - Vector3.right * 10f,
						startPos + Vector3.up * 100f - Vector3.right * 25,
						startPos + Vector3.up * 100f - Vector3.right * 50f,
						targetPostionScreenSpace + Vector3.forward * -10f,
					};

					// The flight takes 2 s, or 0.1 s when skipping. The sequence is done only when
					// this callback runs.
					star.Play(waypoints, EasingType.Linear, false, false, panel.skipAnimation ? 0.1f:2f, new System.Action(
						()=>{ 
							IsDone = true;

							// sealedHeroNode is set only for character rewards, so every other
							// type goes through rewardNode.
							if (sealedHeroNode != null)
							{
								sealedHeroNode.SetActive(true);
								sealedHeroNode.SetToUnlocked();
							}
							else
							{
								rewardNode.SetActive(true);
								rewardNode.AddReward(rewardProp);
							}

							GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_STAMP, eGUI_Control.GUI_NORMAL);//after star has fly in

						}));

					AudioUtils.FireCustomEvent("StarAchieveItemUnlock");

					// Switching to Wait stops any further spawns while the flight plays.
					state = eState.Wait;
				}
				break;

			case eState.Wait:
				if (timerToHide > 0f)
				{
					timerToHide -= dt;
					if (timerToHide <= 0f)
					{
						// The panel is parked far above the view rather than closed here; the
						// flight callback closes it.
						panel.transform.position = Vector3.up * 3000f; //y = 3000;
						GuiManager.Instance.GUIBackground.gameObject.SetActive(false);
						Player.Instance.HasNewlyUnlockedStar = false;
					}
				}
				break;
		}
	}

	/// <summary>
	/// Counts down in Wait; zero means nothing is waiting to be hidden.
	/// </summary>
	private	float	timerToHide;
}
