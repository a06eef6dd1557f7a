/*
 * Supplies the behaviour shared by bomb blocks: a BombDetonator whose radius comes from the id, a
 * spawn pop, an idle pulse and a camera shake on removal. Until the spawn animation ends, Tick
 * runs only that animation. After that it runs the base tick and the pulse.
 */
using TelreVo.Game.Shared;
using UnityEngine;


namespace TelreVo
{
    /// <summary>
    /// 폭탄 설치 블록
    /// </summary>
    public class BombBlockBase : Block
    {
        private const float SpawnDuration = 0.5f;
        
        public SpriteRenderer[] bombs;

		private float idleDuration = 0.5f;
		private float idleTime;
		private int scaleDir = 1;
		private static readonly Vector3 idleMinScale = new Vector3(0.85f, 0.85f, 1f);

		private bool spawnState;
		private float spawnTimer;

		public BombBlockBase(BlockType type) : base(type)
		{
			this.Detonator = new BombDetonator();
		}

		public override void Initialize(BlockId id, BlockProperties props)
		{
			this.cachedLocalScale = sprite.transform.localScale;
			this.Detonator.radius = BombHelper.GetBombRadius(id);

			base.Initialize(id, props);

			// spawn effect
			spawnState = true;
			spawnTimer = 0f;
		}

		public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
		{
			base.OnRemoved(group, blockIndex, subBlockIndex);

			// The shake grows with the radius: radius 2 gives 2 × 2 + 14 = 18.
			float shakeTime = BombHelper.GetBombRadius(this.Id) * 2f + 14f;
			BoardVfx.Instance.cameraShake.Shake(shakeTime, SpawnDuration);
		}

		public override void Tick(float dt)
		{
			if (spawnState)
			{
				SpawnTick(dt);
				return;
			}

			base.Tick(dt);

			idleTime += dt * scaleDir;
			if (idleTime >= idleDuration)
				scaleDir = -1;
			if (idleTime <= 0f)
				scaleDir = 1;
			
			this.transform.localScale = Vector3.Lerp(idleMinScale, Vector3.one, Mathf.Clamp01(this.idleTime / this.idleDuration));
		}

		private void SpawnTick(float dt)
		{
			// A sine over the spawn time rises from 0 to 1 and back. Scale goes from 1 up to 4 at
			// 0.25 seconds and back to 1 at 0.5. t is computed before the timer advances.
			float t = Mathf.Sin(spawnTimer / SpawnDuration * Mathf.PI);
			spawnTimer += dt;

			transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 4f, t);
			if (spawnTimer > SpawnDuration)
			{
				transform.localScale = Vector3.one;
				spawnState = false;
			}
		}

	} // class BombBlockBase


} // namespace TelreVo
