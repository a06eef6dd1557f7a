/*
 * Builds small scenes on the engine host and drives them frame by frame with queued touches, then
 * checks what the UI framework did. MakeScene resets the host and builds a UI camera, input,
 * curves and a GuiManager whose panels load from assets it registers. Depth and Shown read the
 * panel stack back out, and Tap feeds one finger's phases on separate frames. The grid, transition
 * and lunch box tests build their own objects the same way. All run in the "Host" xUnit
 * collection, so they run one at a time against the one host.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
	/// <summary>
	/// The UI framework on the engine stand-in: GuiManager's panel stack with the eGUI_Control modes,
	/// touches reaching the entities through InputManager, a scrolled grid, and the panel transitions
	/// that GuiManager waits on.
	/// </summary>
	[Collection("Host")]
	public class UITests
	{
		/// <summary>
		/// Only these ids get a name-table entry and a registered prefab, so the tests open only
		/// these.
		/// </summary>
		static readonly eGUI_Id[] Panels = { eGUI_Id.GUI_INFO, eGUI_Id.GUI_SETTING, eGUI_Id.GUI_STAMP, eGUI_Id.GUI_INBOX, eGUI_Id.GUI_GACHA };

		/// <summary>
		/// A UI scene: camera, input, curves, GuiManager, and one panel prefab a listed id, each with a
		/// 100x100 button in its middle.
		/// </summary>
		static GuiManager MakeScene(out Camera cam)
		{
			// Every scene starts from Host.Reset, so each test builds its own objects from
			// scratch.
			Host.Reset();
			GameObject camGo = new GameObject("UICamera");
			cam = camGo.AddComponent<Camera>();
			camGo.AddComponent<FluidUICamera>();
			new GameObject("Curves").AddComponent<CurveHelper>();

			InputManager input = new GameObject("Input").AddComponent<InputManager>();
			input.uiCamera = cam;
			input.Enabled = true;

			GuiNameTable table = ScriptableObject.CreateInstance<GuiNameTable>();
			foreach (eGUI_Id id in Panels)
			{
				string name = "Panel_" + id;
				table.nameTable.Add(new GuiEnumMapping() { id = id, name = name });
				// The factory builds a fresh panel on each load. With both transitions off, a
				// panel has no in or out animation to get through in the few frames each test
				// waits.
				Host.RegisterAsset("UI/" + name, () =>
				{
					GameObject go = new GameObject(name);
					UIPanel panel = go.AddComponent<UIPanel>();
					panel.enableTransitionIn = false;
					panel.enableTransitionOut = false;
					GameObject button = new GameObject("Button");
					button.transform.parent = go.transform;
					// The button is a child at the panel's origin, so a tap at the screen's centre
					// lands on it in every panel.
					button.AddComponent<BoxCollider2D>().size = new Vector2(100f, 100f);
					button.AddComponent<UIButton>();
					return go;
				});
			}
			Host.RegisterAsset("UI/_GuiNameTable", () => table);

			GameObject guiGo = new GameObject("Gui");
			// A component added to an inactive object doesn't get Awake until the object is
			// activated, so the cameras are already assigned when GuiManager starts up.
			guiGo.SetActive(false);
			GuiManager gm = guiGo.AddComponent<GuiManager>();
			gm.cameras = new Camera[] { cam };
			guiGo.SetActive(true);
			Host.Run(2);
			return gm;
		}

		static int Depth(GuiManager gm)
		{
			// Inverts the top panel's z. If the top z is -200 - 2 × GUIZInterval, then (z + 200) /
			// -GUIZInterval = 2. The rounding absorbs float error, and an empty stack at z = -200
			// reads 0.
			return (int)System.Math.Round((gm.GetTopZValue() + 200f) / -gm.GUIZInterval);
		}

		static bool Shown(GuiManager gm, eGUI_Id id)
		{
			// A panel counts as shown only while it is in the stack and its object is active. A
			// covered panel can be in the stack but inactive.
			UIPanel p = gm.GetPanelInStack(id);
			return p != null && p.gameObject.activeSelf;
		}

		/// <summary>
		/// Each phase goes in on its own frame. A Moved phase, with the drag as its delta, is sent
		/// only when the finger ends somewhere else, and two frames after Ended give the click time
		/// to be handled.
		/// </summary>
		static void Tap(Vector2 from, Vector2 to)
		{
			Host.AddTouch(0, from, TouchPhase.Began, Vector2.zero);
			Host.Run(1);
			if (to != from)
			{
				Host.AddTouch(0, to, TouchPhase.Moved, to - from);
				Host.Run(1);
			}
			Host.AddTouch(0, to, TouchPhase.Ended, Vector2.zero);
			Host.Run(2);
		}

		[Fact]
		public void PanelStackFollowsTheControlModes()
		{
			Camera cam;
			GuiManager gm = MakeScene(out cam);

			gm.OpenUIPanel(eGUI_Id.GUI_INFO);
			Host.Run(5);
			// GUI_KEEP_PREVIOUS_ACTIVE stacks SETTING on INFO and leaves INFO active, so the depth
			// is 2 and both are shown.
			gm.OpenUIPanel(eGUI_Id.GUI_SETTING, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
			Host.Run(5);
			Assert.Equal(2, Depth(gm));
			Assert.True(Shown(gm, eGUI_Id.GUI_INFO) && Shown(gm, eGUI_Id.GUI_SETTING));

			// An open with no mode pushes STAMP and deactivates SETTING under it.
			gm.OpenUIPanel(eGUI_Id.GUI_STAMP);
			Host.Run(5);
			Assert.Equal(3, Depth(gm));
			Assert.False(Shown(gm, eGUI_Id.GUI_SETTING));

			// Only the top panel closes; a close naming another panel is ignored.
			gm.CloseUIPanel(eGUI_Id.GUI_INFO);
			Host.Run(5);
			Assert.Equal(3, Depth(gm));
			UIPanel stamp = gm.GetPanelInStack(eGUI_Id.GUI_STAMP);
			gm.CloseUIPanel();
			Host.Run(5);
			Assert.Equal(2, Depth(gm));
			// Unity's overloaded == reports a destroyed object as null, which Assert.Null's
			// reference check would not.
			Assert.True(stamp == null);
			Assert.True(Shown(gm, eGUI_Id.GUI_SETTING));

			// GUI_PURGE_PREVIOUS replaces SETTING with INBOX, leaving INFO and INBOX at depth 2.
			gm.OpenUIPanel(eGUI_Id.GUI_INBOX, eGUI_Control.GUI_PURGE_PREVIOUS);
			Host.Run(5);
			Assert.Equal(2, Depth(gm));
			Assert.Null(gm.GetPanelInStack(eGUI_Id.GUI_SETTING));

			// GUI_PURGE_ALL empties the stack before pushing, so GACHA is alone at depth 1.
			gm.OpenUIPanel(eGUI_Id.GUI_GACHA, eGUI_Control.GUI_PURGE_ALL);
			Host.Run(5);
			Assert.Equal(1, Depth(gm));
			Assert.Null(gm.GetPanelInStack(eGUI_Id.GUI_INFO));
			Assert.True(Shown(gm, eGUI_Id.GUI_GACHA));
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void OnlyTheTopPanelTakesATapAndDraggingOffCancelsIt()
		{
			Camera cam;
			GuiManager gm = MakeScene(out cam);
			gm.OpenUIPanel(eGUI_Id.GUI_INFO);
			gm.OpenUIPanel(eGUI_Id.GUI_SETTING, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
			Host.Run(10);

			int top = 0, under = 0;
			// Both buttons sit at the screen's centre, one panel over the other, so the counts
			// show which panel took the tap.
			gm.GetPanelInStack(eGUI_Id.GUI_SETTING).GetComponentInChildren<UIButton>().evClick += b => top++;
			gm.GetPanelInStack(eGUI_Id.GUI_INFO).GetComponentInChildren<UIButton>().evClick += b => under++;
			Vector2 center = new Vector2(Screen.width / 2f, Screen.height / 2f);

			Tap(center, center);
			Assert.Equal(1, top);
			Assert.Equal(0, under);

			// The finger goes down on the button and is lifted 300 px off it, well past its
			// 100-wide box, so no click is counted.
			Tap(center, center + new Vector2(300f, 0f));
			Assert.Equal(1, top);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void AScrolledGridFollowsTheFingerStopsAtItsEndAndFocusesAnItem()
		{
			Camera cam;
			MakeScene(out cam);

			GameObject gridGo = new GameObject("Grid");
			// The grid is built inactive so that size, clipping, layout and template are all set
			// before its components start up.
			gridGo.SetActive(false);
			gridGo.AddComponent<BoxCollider2D>().size = new Vector2(300f, 300f);
			exClipping clip = gridGo.AddComponent<exClipping>();
			clip.width = 300f;
			clip.height = 300f;
			UIGrid grid = gridGo.AddComponent<UIGrid>();
			UIScrollView scroll = gridGo.AddComponent<UIScrollView>();
			grid.noOfItemPerLine = 2;
			grid.padding = Vector2.zero;
			GameObject template = new GameObject("Item");
			template.transform.parent = gridGo.transform;
			template.AddComponent<BoxCollider2D>().size = new Vector2(100f, 100f);
			grid.itemObject = template.AddComponent<UIEntity>();
			gridGo.SetActive(true);
			for (int i = 0; i < 10; i++)
				grid.Append();
			scroll.RefreshView();
			Host.Run(2);

			// Ten 100x100 items, two a line: five lines, 200 more than the 300 high view.
			Assert.Equal(new Vector2(200f, 500f), scroll.ContentSize);
			// The template was parented first and sits at index 0, so index 1 is taken as the
			// first appended item.
			Transform first = gridGo.transform.GetChild(1);
			float y0 = first.position.y;

			Vector2 center = new Vector2(Screen.width / 2f, Screen.height / 2f);
			Vector2 moved = center + new Vector2(0f, 30f);
			// The 30 px finger move is converted to world units. The first item must have moved by
			// that much, to two decimals, while the finger is still down.
			float worldMove = (cam.ScreenToWorldPoint(moved) - cam.ScreenToWorldPoint(center)).y;
			Host.AddTouch(0, center, TouchPhase.Began, Vector2.zero);
			Host.Run(1);
			Host.AddTouch(0, moved, TouchPhase.Moved, moved - center);
			Host.Run(1);
			Assert.Equal(worldMove, first.position.y - y0, 2);

			Host.AddTouch(0, moved, TouchPhase.Ended, Vector2.zero);
			Host.Run(60);
			// After the release, the content ends at its far end: 500 of content less the 300-high
			// view leaves 200 of travel.
			Assert.Equal(200f, first.position.y - y0, 2);

			// Focusing index 0 auto-scrolls the content back until the first item is at its
			// starting height again.
			scroll.FocusToIndex(0, 0.5f);
			Assert.True(scroll.IsAutoScrolling);
			Host.Run(40);
			Assert.False(scroll.IsAutoScrolling);
			Assert.Equal(y0, first.position.y, 2);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void APackageTransitionClosesItsTeethOnTheWayOut()
		{
			Host.Reset();
			GameObject camGo = new GameObject("UICamera");
			camGo.AddComponent<Camera>();
			camGo.AddComponent<ex2DRenderer>();
			camGo.AddComponent<FluidUICamera>();
			var package = new GameObject("package").AddComponent<UITransitionPackage>();
			package.curveType = UITransition.TransitionCurveType.NULL;
			package.useLastUIPosOnCreate = false;
			package.desiredTeethGapHeightPortrait = package.desiredTeethGapHeightLandscape = 400f;
			package.topTeeth = new GameObject("top").transform;
			package.bottomTeeth = new GameObject("bottom").transform;
			package.centerTear = new GameObject("tear").transform;
			package.tearClipping = new GameObject("clip").AddComponent<exClipping>();
			package.centerSprite = new GameObject("center").AddComponent<ex3DSprite>();
			package.tearOffSprite = new GameObject("tearOff").AddComponent<ex3DSprite>();
			package.OnCreated();

			package.TransitIn();
			Assert.True(Host.RunUntil(() => package.curState == UITransition.State.done, 200));
			Assert.Equal(200f, package.topTeeth.position.y, 2);
			package.TransitOut();
			Assert.True(Host.RunUntil(() => package.curState == UITransition.State.done, 200));
			// On the way out the teeth close nearly shut, to 10 above and 10 below the centre.
			Assert.Equal(10f, package.topTeeth.position.y, 2);
			Assert.Equal(-10f, package.bottomTeeth.position.y, 2);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void HidingALevelUpLunchBoxHidesItsSub()
		{
			Host.Reset();
			GameObject go = new GameObject("lunchBox");
			// The box is built inactive for the same reason as the grid: its fields are assigned
			// before it starts up.
			go.SetActive(false);
			var box = go.AddComponent<UICharacterLevelUpLunchBox>();
			box.mainFlag = new GameObject("mainFlag").AddComponent<ex3DSprite>();
			box.leftEle = new GameObject("leftEle").AddComponent<UICharacterLevelUpLunchBoxCharacter>();
			box.rightEle = new GameObject("rightEle").AddComponent<UICharacterLevelUpLunchBoxCharacter>();
			go.SetActive(true);

			// With a sub set, hiding the characters deactivates the right element and showing them
			// brings it back.
			box.HasSub(true);
			box.HideCharacters();
			Assert.False(box.rightEle.gameObject.activeSelf);
			box.ShowCharacters();
			Assert.True(box.rightEle.gameObject.activeSelf);
			Assert.Empty(Host.Exceptions);
		}

		static UITransition Step(string name, Transform parent, List<string> log)
		{
			// Each step is parented under the chain and logs "<name> in" and "<name> out" into the
			// shared list, so the test can check the order of the events.
			var step = new GameObject(name).AddComponent<UITransition>();
			step.transform.parent = parent;
			step.evOnTransitionIn += () => log.Add(name + " in");
			step.evOnTransitionOut += () => log.Add(name + " out");
			return step;
		}

		[Fact]
		public void TransitionChainEntersInOrderAndLeavesBackward()
		{
			Host.Reset();
			var log = new List<string>();
			var chain = new GameObject("chain").AddComponent<UITransitionChain>();
			UITransition first = Step("first", chain.transform, log);
			UITransition second = Step("second", chain.transform, log);
			chain.transitionList.Add(first);
			chain.transitionList.Add(second);
			chain.evOnTransitionIn += () => log.Add("chain in");
			chain.evOnTransitionOut += () => log.Add("chain out");

			chain.TransitIn();
			Host.Frame();
			// One frame in, only the first step is transitioning and the second is still done, so
			// the chain runs its steps one at a time.
			Assert.Equal(UITransition.State.transitionIn, first.curState);
			Assert.Equal(UITransition.State.done, second.curState);

			Assert.True(Host.RunUntil(() => chain.curState == UITransition.State.done, 200));
			Assert.Equal(new[] { "first in", "second in", "chain in" }, log);

			log.Clear();
			chain.TransitOut();
			Assert.True(Host.RunUntil(() => chain.curState == UITransition.State.done, 200));
			// Leaving runs the steps in reverse, then raises the chain's own event, and the chain
			// deactivates its object at the end.
			Assert.Equal(new[] { "second out", "first out", "chain out" }, log);
			Assert.False(chain.gameObject.activeSelf);
		}
	}
}
