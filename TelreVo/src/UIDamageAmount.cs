/*
 * Floating damage number with an optional "+N" bonus and a label image (bonus, critical or plain
 * damage) in Japanese or the fallback language. Start picks the label textures, Play fills in the
 * numbers and label, and Flash restarts a highlight. The owner must call Tick each frame; it fades
 * the text color from red to NumberColor and shrinks the scale from MaxScale to 1 over the Play
 * duration.
 */
using TelreVo.Game.Shared;
using UnityEngine;

public class UIDamageAmount : UIFloatingNumber
{
	private const float ScaleInDuration = 1f;
	public UIGraphicNumber DamageBonusAmount;
	public Transform DamageBonusPlusSign;
	public ex3DSprite BonusCritical;
	public exTextureInfo BonusEN;
	public exTextureInfo BonusJA;
	public exTextureInfo CriticalEN;
	public exTextureInfo CriticalJA;
	public exTextureInfo DamageEN;
	public exTextureInfo DamageJA;
	private static Color NumberColor = new Color(0.84f, 0f, 0f, 1f);
	private exTextureInfo LocBonus;
	private exTextureInfo LocCritical;
	private exTextureInfo LocDamage;
	private float ScaleInTimer;
	private Vector3 Setter;
	private float MaxScale;
	/// <summary>
	/// X position of the plus sign: [0] for a one-digit bonus, [1] for two or more digits. For
	/// example, a bonus of 12 places it at -204.
	/// </summary>
	private float[] PlusOffset = new float[] { -140f, -204f };
	/// <summary>
	/// Starts equal to the duration, so Tick does nothing until Flash resets it.
	/// </summary>
	private float ColorHighlightTimer = 0.8f;
	private float ColorHighlightDuration = 0.8f;

	private void Start()
	{
		if (GameData.Instance.currentLanguage == eLanguages.ja)
		{
			LocBonus = BonusJA;
			LocCritical = CriticalJA;
			LocDamage = DamageJA;
		}
		else
		{
			LocBonus = BonusEN;
			LocCritical = CriticalEN;
			LocDamage = DamageEN;
		}
	}

	/// <summary>
	/// The duration drives both OneShot and the highlight length. A bonus of 0 or less hides the
	/// bonus number.
	/// </summary>
	public void Play(int damageBonus, int damageAmount, eLabel label, float duration, float maxScale, Transform parent)
	{
		MaxScale = maxScale;
		ColorHighlightDuration = duration;
		if (damageBonus > 0)
		{
			DamageBonusAmount.SetActive(true);
			DamageBonusAmount.SetNumber(damageBonus);
			var local = DamageBonusPlusSign.localPosition;
			if (damageBonus > 9)
			{
				local.x = PlusOffset[1];
			}
			else
			{
				local.x = PlusOffset[0];
			}
			DamageBonusPlusSign.localPosition = local;
		}
		else
		{
			DamageBonusAmount.SetActive(false);
		}
		this.OneShot(damageAmount, duration, parent);
		switch (label)
		{
			case eLabel.Bonus:
				BonusCritical.gameObject.SetActive(true);
				BonusCritical.textureInfo = LocBonus;
				break;
			case eLabel.Critical:
				BonusCritical.gameObject.SetActive(true);
				BonusCritical.textureInfo = LocCritical;
				break;
			case eLabel.None:
				BonusCritical.gameObject.SetActive(true);
				BonusCritical.textureInfo = LocDamage;
				break;
		}
	}

	public void Flash()
	{
		ColorHighlightTimer = 0f;
	}

	/// <summary>
	/// The fraction is taken before dt is added. With duration 0.8 and timer 0.4, the color and
	/// scale are halfway; the last applied step stays just short of NumberColor and scale 1.
	/// </summary>
	public void Tick(float dt)
	{
		if (ColorHighlightTimer < ColorHighlightDuration)
		{
			var l = ColorHighlightTimer / ColorHighlightDuration;
			var color = Color.Lerp(Color.red, NumberColor, l);

			ColorHighlightTimer += dt;
			textObject.SetColor(color);

			transform.localScale = Vector3.Lerp(Vector3.one * MaxScale, Vector3.one, l);
		}
	}

	private void OnDisable()
	{
		if (DamageBonusAmount != null)
			DamageBonusAmount.SetActive(false);
	}

	public enum eLabel : int
	{
		Bonus = 0,
		Critical = 1,
		None = 2,
	}
}
