using UnityEngine;

/// <summary>
/// Depths (z) of what the stage draws; the camera looks down +z, so a smaller z is in front.
/// Offsets meant for Vector3.forward * value are relative to the object they move.
/// </summary>
public static class UIDepthDefinition
{
	// Behind the blocks.
	public const float HiddenFloor = 2f;
	public const float BlackHole = 1.5f;
	public const float BombGlow = 1f;
	public const float BlockGlow = 1f;
	public const float BlockConnectors = 0.5f;

	// Offsets toward the camera.
	public static readonly Vector3 MonsterDamageOffset = new Vector3(0f, 0f, -1f);
	public const float HiddenStairs = -2f;
	public const float MonsterFace = -8f;
	public const float IceBreakParticle = -12f;
	public const float BlockAnchorSelectedHighlight = -16f;
	public const float StageElements = -20f;
	public const float Treasure = -22f;
	public const float CoinHint = -25f;
	public const float BombHint = -25f;
	public const float CountHint = -26f;
	public const float BossMovement = -28f;
	public const float MonsterShakeHighPriority = -29f;
	public const float DeadMonster = -30f;
	public const float FinalRandomBombPlacement = -30f;
	public const float DeadMonsterCoins = -35f;
	public const float MonsterIntro = -35f;
	public const float UFO = -40f;
	public const float StageStarstick = -42f;
	public const float LeaderFlag = -45f;
	public const float BringToFront = -50f;
	public const float FloatingText = -60f;
	public const float SkillScreenVfx = -100f;

	public static void SetDepth(Transform transform, float depth)
	{
		Vector3 p = transform.position;
		p.z = depth;
		transform.position = p;
	}

	/// <summary>The slot's position at the depth of the stage elements over the board.</summary>
	public static Vector3 GetBlockDepthFromSlot(TelreVo.Slot slot)
	{
		Vector3 p = slot.Position;
		p.z = StageElements;
		return p;
	}
}
