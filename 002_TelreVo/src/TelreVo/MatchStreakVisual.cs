using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// The streak count shown on a block. SetBonus takes the new count; Sync puts it on the label.
	/// </summary>
	public class MatchStreakVisual : MonoBehaviour
	{
		public GameObject label;
		public TextMesh text;

		public int Bonus { get; private set; }
		public int ShownBonus { get; private set; }

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
			if (!active)
				Bonus = ShownBonus = 0;
		}

		public void SetBonus(int bonus)
		{
			Bonus = bonus;
		}

		public void Sync()
		{
			ShownBonus = Bonus;
			if (text != null)
				text.text = "x" + ShownBonus;
			if (label != null)
				label.SetActive(ShownBonus > 0);
		}
	}
}
