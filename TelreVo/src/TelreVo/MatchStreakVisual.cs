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

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
			if (!active)
				Bonus = 0;
		}

		public void SetBonus(int bonus)
		{
			Bonus = bonus;
		}

		public void Sync()
		{
			if (text != null)
				text.text = "x" + Bonus;
			if (label != null)
				label.SetActive(Bonus > 0);
		}
	}
}
