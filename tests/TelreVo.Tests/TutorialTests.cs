using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
	/// <summary>
	/// The boot tutorial: a first start offline plays TutorialStageGameState on the NormalStage scene built from its
	/// views; each step is played by the touch it asks for, and the end sets playedTutorial and moves on to the world.
	/// </summary>
	[Collection("Host")]
	public class TutorialTests
	{
		static UITutorialController Tutorial { get { return UnityEngine.Object.FindObjectOfType<UITutorialController>(); } }

		// Runs until the step is on and ready for its touch, then touches.
		static void Play(string step, Func<bool> ready, Action touch)
		{
			Assert.True(Host.RunUntil(() => Tutorial != null && Tutorial.currentStep != null && Tutorial.currentStep.ToString() == step && ready(), 1200), step);
			touch();
		}

		static bool PageTappable() { return Tutorial.infoOverlay.blocker.isEnabled; }

		static bool BoardTakesInput() { return Stage.Current.Board.InputEnabled; }

		static Vector2 Point(Vector3 world)
		{
			return InputManager.Instance.uiCamera.WorldToScreenPoint(world);
		}

		static void Touch(Vector2 from, Vector2 to)
		{
			Host.AddTouch(0, from, TouchPhase.Began, Vector2.zero);
			Host.Frame();
			for (int i = 1; i <= 10; i++)
			{
				Host.AddTouch(0, Vector2.Lerp(from, to, i / 10f), TouchPhase.Moved, Vector2.zero);
				Host.Frame();
			}
			Host.AddTouch(0, to, TouchPhase.Ended, Vector2.zero);
			Host.Frame();
		}

		static void Drag(int q, int r, int toQ, int toR)
		{
			Touch(Point(Stage.Current.Board.GetSlot(q, r).Position), Point(Stage.Current.Board.GetSlot(toQ, toR).Position));
		}

		static void Tap(Component target)
		{
			Touch(Point(target.transform.position), Point(target.transform.position));
		}

		[Fact]
		public void TheStepsArePlayedByTouchesAndTheEndSetsPlayedTutorialForTheWorld()
		{
			GameStart.NewDataDir("TutorialTests");
			GameStart.RegisterScenes("MicroBootstrap", "Boot", "SplashLoader", "Loader", "NormalStage");
			try
			{
				Application.LoadLevel("MicroBootstrap");
				Play("UITutorialStepInfo1", PageTappable, () => Tap(Tutorial.infoOverlay.blocker));
				Play("UITutorialStepInfo2", PageTappable, () => Tap(Tutorial.infoOverlay.blocker));
				Play("UITutorialStepConnect", BoardTakesInput, () => Drag(4, 4, 2, 3));
				Play("UITutorialStepSnipe", BoardTakesInput, () => Drag(4, 2, 2, 3));
				Play("UITutorialStepAppend", BoardTakesInput, () => Drag(3, 4, 3, 3));
				Play("UITutorialStepAppend", BoardTakesInput, () => Drag(4, 4, 3, 4));
				Play("UITutorialStepAppend", BoardTakesInput, () => Drag(5, 4, 4, 3));
				Play("UITutorialStepBomb", BoardTakesInput, () => Drag(5, 4, 5, 4));
				HudSkillRankBar skill = Hud.Instance.skillBar.rankButtons[0];
				Play("UITutorialStepSkill", () => skill.activateButton.gameObject.activeInHierarchy, () => Tap(skill.activateButton));
				Play("UITutorialStepInfo3", PageTappable, () => Tap(Tutorial.infoOverlay.blocker));

				Assert.True(Host.RunUntil(() => PlayerPreference.HasKey(PlayerPreference.ePreferences.playedTutorial), 1200));
				Assert.Empty(Host.Exceptions);
				FieldInfo stack = typeof(GameStateManager).GetField("stateStack", BindingFlags.NonPublic | BindingFlags.Instance);
				Assert.True(Host.RunUntil(() => Array.Exists(new ArrayList((ICollection)stack.GetValue(GameStateManager.Instance)).ToArray(), s => s is WorldGameState), 120));
			}
			finally
			{
				// The login state stays the one LanguageLoader fades in (a static the game never clears); later tests load languages.
				typeof(LoginGameState).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			}
		}
	}
}
