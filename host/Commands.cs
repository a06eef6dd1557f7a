// The host's typed commands: each runs its input through the engine stand-in, then the frames it takes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace GameHost
{
	static class Commands
	{
		const int Settle = 10;
		const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

		/// <summary>Runs one command line; false ends the input.</summary>
		public static bool Run(string line)
		{
			string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
				return true;
			string rest = line.Substring(words[0].Length).Trim();
			switch (words[0])
			{
				case "wait":
					Host.Run((int)Math.Round(ParseFloat(words[1]) * 60f));
					return true;
				case "tap":
					Tap(rest);
					return true;
				case "touch":
					Touch(new Vector2(ParseFloat(words[1]), ParseFloat(words[2])), new Vector2(ParseFloat(words[1]), ParseFloat(words[2])));
					return true;
				case "drag":
					Touch(new Vector2(ParseFloat(words[1]), ParseFloat(words[2])), new Vector2(ParseFloat(words[3]), ParseFloat(words[4])));
					return true;
				case "back":
					Host.PressKey(KeyCode.Escape);
					Host.Run(Settle);
					return true;
				case "answer":
					Answer(rest);
					return true;
				case "type":
					if (!Host.Type(rest))
						Console.WriteLine("no keyboard open");
					Host.Run(Settle);
					return true;
				case "link":
					// The app opened from a link, as the native plug-in hands it over: the launch URL kept, then the
					// app becomes active.
					PlayerPrefs.SetString("DR_Launch_Url", rest);
					GameStateManager.Instance.OnApplicationDidBecomeActive(rest);
					Host.Run(Settle);
					return true;
				case "page":
					// A message from the shown web page's script (no page runs in the web view's stand-in).
					foreach (WebViewObject view in UnityEngine.Object.FindObjectsOfType<WebViewObject>())
						view.SendFromPage(rest);
					Host.Run(Settle);
					return true;
				case "screen":
					PrintScreen();
					return true;
				case "quit":
					return false;
				default:
					Console.WriteLine("unknown command " + words[0]);
					return true;
			}
		}

		static float ParseFloat(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		// A touch from one screen point to another: began, a moved step a frame, ended, then the frames it settles in.
		static void Touch(Vector2 from, Vector2 to)
		{
			Host.AddTouch(0, from, TouchPhase.Began, Vector2.zero);
			Host.Frame();
			const int steps = 10;
			Vector2 last = from;
			for (int i = 1; from != to && i <= steps; i++)
			{
				Vector2 p = Vector2.Lerp(from, to, (float)i / steps);
				Host.AddTouch(0, p, TouchPhase.Moved, p - last);
				Host.Frame();
				last = p;
			}
			Host.AddTouch(0, to, TouchPhase.Ended, Vector2.zero);
			Host.Run(Settle);
		}

		// The object of that name or path (a/b/c, matched from its end), nearest the cameras when several are shown;
		// touched at its screen point through a camera that sees its layer.
		static void Tap(string path)
		{
			string[] parts = path.Split('/');
			Transform target = null;
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
				if (Matches(t, parts) && (target == null || t.position.z < target.position.z))
					target = t;
			if (target == null)
			{
				Console.WriteLine("no object " + path);
				return;
			}
			Camera cam = null;
			Vector3 point = Vector3.zero;
			foreach (Camera c in UnityEngine.Object.FindObjectsOfType<Camera>())
			{
				if (!c.enabled || (c.cullingMask & (1 << target.gameObject.layer)) == 0)
					continue;
				Vector3 p = c.WorldToScreenPoint(target.position);
				bool onScreen = p.x >= 0 && p.y >= 0 && p.x <= UnityEngine.Screen.width && p.y <= UnityEngine.Screen.height;
				// The camera that shows only the fewest layers (the UI camera) before one that shows all.
				if (onScreen && (cam == null || Bits(c.cullingMask) < Bits(cam.cullingMask)))
				{
					cam = c;
					point = p;
				}
			}
			if (cam == null)
			{
				Console.WriteLine("no camera shows " + path);
				return;
			}
			Console.WriteLine("tap " + Path(target, null) + " at " + point.x.ToString("0", CultureInfo.InvariantCulture) + "," + point.y.ToString("0", CultureInfo.InvariantCulture));
			Touch(point, point);
		}

		static bool Matches(Transform t, string[] parts)
		{
			for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
				if (t == null || t.name != parts[i])
					return false;
			return true;
		}

		static int Bits(int mask)
		{
			int n = 0;
			for (uint m = (uint)mask; m != 0; m &= m - 1)
				n++;
			return n;
		}

		// Presses the button of that text on the open native dialog, as the plug-in reports it.
		static void Answer(string text)
		{
			foreach (AndroidDialog d in UnityEngine.Object.FindObjectsOfType<AndroidDialog>())
				if (text == d.yes || text == d.no)
				{
					d.onPopUpCallBack(text == d.yes ? "0" : "1");
					Host.Run(Settle);
					return;
				}
			foreach (AndroidMessage m in UnityEngine.Object.FindObjectsOfType<AndroidMessage>())
				if (text == m.ok)
				{
					m.onPopUpCallBack("0");
					Host.Run(Settle);
					return;
				}
			Console.WriteLine("no dialog button " + text);
		}

		// The loaded scene, the game states (bottom first), the open panels (top last), the top panel's active
		// buttons, labels and graphic numbers (the scene's buttons and numbers when no panel is open), an open native dialog and
		// the pages opened since the last screen.
		static void PrintScreen()
		{
			Console.WriteLine("scene " + Application.loadedLevelName);
			StringBuilder b = new StringBuilder("states");
			if (GameStateManager.Instance != null)
				foreach (object s in BottomFirst(GameStateManager.Instance, "stateStack"))
					b.Append(' ').Append(s.GetType().Name);
			Console.WriteLine(b);
			UIPanel top = null;
			b = new StringBuilder("panels");
			if (GuiManager.Instance != null)
				foreach (UIPanel p in BottomFirst(GuiManager.Instance, "panelStack"))
				{
					b.Append(' ').Append(p.GUI_Id.ToString().Substring(4));
					top = p;
				}
			Console.WriteLine(b);
			if (top != null)
				PrintView(top.transform, top.transform);
			else
			{
				foreach (UIButton button in UnityEngine.Object.FindObjectsOfType<UIButton>())
					Console.WriteLine("  button " + Path(button.transform, null) + Texts(button.transform));
				foreach (UIGraphicNumber number in UnityEngine.Object.FindObjectsOfType<UIGraphicNumber>())
					if (number.gameObject.activeInHierarchy && TelreVo.Stage.Current == null)
						Console.WriteLine("  number " + Path(number.transform, null) + " " + Shown(number));
			}
			PrintBoard();
			foreach (AndroidMessage m in UnityEngine.Object.FindObjectsOfType<AndroidMessage>())
				Console.WriteLine("dialog \"" + m.title + "\": " + m.message + " [" + m.ok + "]");
			foreach (AndroidDialog d in UnityEngine.Object.FindObjectsOfType<AndroidDialog>())
				Console.WriteLine("dialog \"" + d.title + "\": " + d.message + " [" + d.yes + "] [" + d.no + "]");
			foreach (string url in Host.OpenedURLs)
				Console.WriteLine("opened " + url);
			Host.OpenedURLs.Clear();
		}

		// A stage while it plays: its tutorial step and texts; the timer, score and monsters (a monster that is down is
		// tapped to finish it; a finished one is left out); then the board a row a line from the top: each slot's block (its id without BBS_ for an
		// element block, else its type without BTY_; "-" for none) at its screen point, for taps and drags.
		static void PrintBoard()
		{
			TelreVo.Stage stage = TelreVo.Stage.Current;
			if (stage == null || stage.Board == null || stage.Board.Slots == null || stage.Board.Slots[0] == null || TelreVo.InputManager.Instance == null)
				return;
			Camera cam = TelreVo.InputManager.Instance.uiCamera;
			UITutorialController tutorial = UnityEngine.Object.FindObjectOfType<UITutorialController>();
			if (tutorial != null && tutorial.currentStep != null)
				Console.WriteLine("tutorial " + tutorial.currentStep + " (" + tutorial.currentMode + ")" + Texts(tutorial.transform));
			StringBuilder b = new StringBuilder("stage " + stage.Resource.Id + " " + stage.State + (stage.Board.InputEnabled ? ", input on" : ", input off") + " time " + stage.PlayTimer.TimeLeft.ToString("0.0", CultureInfo.InvariantCulture) + " score " + stage.Score + " coins " + stage.Coins + (stage.IsCandyEvent ? " candy " + stage.Candy : "") + " monsters");
			foreach (TelreVo.StageMonster m in stage.Monsters)
			{
				if (m == null || m.IsCollected)
					continue;
				Vector3 p = cam.WorldToScreenPoint(m.Position);
				TelreVo.HexCoord hc = TelreVo.HexUtils.WorldToHex(m.Position);
				b.Append(' ').Append(m.characterId.ToString().Replace("CBS_CHAR_", "")).Append(m.IsDead ? "(down)" : "(" + ((int)m.Health) + ")");
				b.Append('@').Append(p.x.ToString("0", CultureInfo.InvariantCulture)).Append(',').Append(p.y.ToString("0", CultureInfo.InvariantCulture));
				b.Append(" on row ").Append(hc.r).Append(" column ").Append(hc.q);
			}
			Console.WriteLine(b);
			for (int r = TelreVo.HexUtils.MaxRows - 1; r >= 0; r--)
			{
				b = new StringBuilder("  row " + r + ":");
				for (int q = 0; q < TelreVo.HexUtils.Columns; q++)
				{
					TelreVo.Slot slot = stage.Board.GetSlot(q, r);
					if (slot == null)
						continue;
					Vector3 p = cam.WorldToScreenPoint(slot.Position);
					string kind = slot.block == null ? "-" : slot.block.Type == TelreVo.Game.Shared.BlockType.BTY_HERO ? slot.block.Id.ToString().Replace("BBS_", "") : slot.block.Type.ToString().Replace("BTY_", "");
					b.Append(' ').Append(kind).Append('@').Append(p.x.ToString("0", CultureInfo.InvariantCulture)).Append(',').Append(p.y.ToString("0", CultureInfo.InvariantCulture));
				}
				Console.WriteLine(b);
			}
		}

		static IEnumerable BottomFirst(object owner, string field)
		{
			object[] items = new ArrayList((ICollection)owner.GetType().GetField(field, Private).GetValue(owner)).ToArray();
			Array.Reverse(items);
			return items;
		}

		static void PrintView(Transform t, Transform panel)
		{
			if (!t.gameObject.activeInHierarchy)
				return;
			if (t.GetComponent<UIButton>() != null)
			{
				Console.WriteLine("  button " + Path(t, panel) + Texts(t) + Numbers(t));
				return;
			}
			UIGraphicNumber number = t.GetComponent<UIGraphicNumber>();
			if (number != null)
			{
				Console.WriteLine("  number " + Path(t, panel) + " " + Shown(number));
				return;
			}
			if (t.GetComponent<UITextIcon>() != null || t.GetComponent<TextMesh>() != null)
			{
				string texts = Texts(t);
				if (texts.Length > 0)
					Console.WriteLine("  label " + Path(t, panel) + texts);
				return;
			}
			foreach (Transform child in t)
				PrintView(child, panel);
		}

		// The texts of the active text meshes at and below t.
		static string Texts(Transform t)
		{
			StringBuilder b = new StringBuilder();
			foreach (TextMesh m in t.GetComponentsInChildren<TextMesh>())
				if (!string.IsNullOrEmpty(m.text))
					b.Append(b.Length == 0 ? " \"" : " ").Append(m.text.Replace("\n", " "));
			return b.Length == 0 ? "" : b.Append('"').ToString();
		}

		// The graphic numbers shown on a button (a price), each with what it shows.
		static string Numbers(Transform t)
		{
			StringBuilder b = new StringBuilder();
			foreach (UIGraphicNumber number in t.GetComponentsInChildren<UIGraphicNumber>())
				b.Append(" number ").Append(number.name).Append(' ').Append(Shown(number));
			return b.ToString();
		}

		// What a graphic number shows: the text it was given, else its value.
		static string Shown(UIGraphicNumber number)
		{
			return number.valueText ?? number.value.ToString();
		}

		// The path of t below root (from its scene root when root is null), as tap takes it.
		static string Path(Transform t, Transform root)
		{
			string path = t.name;
			for (Transform p = t.parent; p != null && p != root && t != root; p = p.parent)
				path = p.name + "/" + path;
			return path;
		}
	}
}
