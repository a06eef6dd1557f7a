/*
 * Activate hides the monster and listens for first-hero attacks. Each attack on this monster
 * counts down from reqAttackCount, and at zero or on death the monster reappears and stops
 * listening.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class MonsterSkill_SPP_INVISIBLE_TAKE_ATTACK : MonsterSkill
	{
		int reqAttackCount;
		int attacksLeft;

		public override void Initialize(StageMonster monster)
		{
			base.Initialize(monster);

			SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];
			reqAttackCount = levelProps.Params[0].GetInt();
		}

		public override void OnMonsterKilled(DamageMetadata meta)
		{
			base.OnMonsterKilled(meta);

			IsActive = false;
			Hide(false);
		}

		public override void Activate()
		{
			base.Activate();

			Hide(true);
		}

		void OnAttack(StageMonster monster)
		{
			if(monster != Monster) return;

			attacksLeft--;
			// With reqAttackCount 0 or less, the first attack reveals the monster.
			if(attacksLeft <= 0)
			{
				Hide(false);
				IsActive = false;
			}
		}

		void Hide(bool hide)
		{
			Monster.IsHidden = hide;
			Monster.SetActive(!Monster.IsHidden);

			if(hide)
			{
				// The counter resets on every hide.
				attacksLeft = reqAttackCount;

				// Removing before adding keeps a single subscription if Hide(true) runs twice.
				Stage.Current.Logic.OnAttackedByFirstHeroEvent -= OnAttack;
				Stage.Current.Logic.OnAttackedByFirstHeroEvent += OnAttack;

				ObjectPool.Instance.SpawnObject(BoardVfx.Instance.secretDoorDisappear, Monster.Position);
			}
			else
			{
				Stage.Current.Logic.OnAttackedByFirstHeroEvent -= OnAttack;

				Vector3 fxPos = Monster.Position;
				fxPos.z = UIDepthDefinition.BlockGlow;
				ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombAppear, fxPos);
			}
		}
	}
}
