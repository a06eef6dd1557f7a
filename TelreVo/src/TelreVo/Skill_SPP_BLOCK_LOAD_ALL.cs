/*
 * Adds match-streak load to the blocks under every hero on the board, shown behind a large copy of
 * the skill owner's face. The face object is built once in the constructor and is shown with a
 * particle effect when the intro ends. The base class picks entries from toAddLoad through the
 * generated indices, and OnAddLoad and OnPlayVfx act on those blocks. Blocks are raised to
 * SkillScreenVfx depth while the effect plays and are moved back in Deactivate.
 */
using UnityEngine;

namespace TelreVo
{
	public class Skill_SPP_BLOCK_LOAD_ALL : Skill_BlockLoadGroup
	{
		SpriteRenderer face;
		Transform faceTr;
		ParticleSystem faceVfx;

		public Skill_SPP_BLOCK_LOAD_ALL(Game.Shared.SkillProperties props, int level) : base(props, level)
		{
			faceTr = ((GameObject)GameObject.Instantiate(CharacterPool.Instance.baseHeroTemplate.gameObject, Vector3.zero, Quaternion.identity)).transform;
			faceTr.gameObject.SetActive(true);
			face = faceTr.GetComponentInChildrenFast<SpriteRenderer>();
			faceTr.position = Vector3.forward * (UIDepthDefinition.SkillScreenVfx - 20);
			faceTr.localScale = new Vector3(4, 4, 1);
			faceTr.gameObject.SetActive(false);
		}

		protected override void ActivateFunction()
		{
			// The face shows the sprite of whichever hero owns the skill at activation time.
			face.sprite = SkillOwner.face.sprite;
			loadCount = GetParam(Rank, 0).GetInt();
			count = 1;	//	hack
			base.ActivateFunction();

			introDelay = 1f;
			vfxRepeatCountMax = Rank;
			vfxRepeatInterval = 1f;

		}

		protected override void Deactivate()
		{
			int block_index = 0;
			Block block = null;
			for (int i = 0; i < generated.Count; i++)
			{
				block_index = generated[i];
				block = toAddLoad[block_index];
				// Undoes the depth shift from OnPlayVfx by subtracting SkillScreenVfx from each
				// generated block.
				block.transform.position -= Vector3.forward * UIDepthDefinition.SkillScreenVfx;
			}

			faceTr.gameObject.SetActive(false);
			// faceVfx is the effect spawned in OnIntroEnd; it goes back to the pool and its
			// reference is cleared.
			ObjectPool.Instance.ReleaseObject(faceVfx.gameObject);
			faceVfx = null;
			base.Deactivate();
		}

		protected override void OnIntroEnd()
		{
			faceVfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.newCharacterUnlockFX, Vector3.forward * UIDepthDefinition.SkillScreenVfx, null).particleSystem;
			faceVfx.Play();
			faceTr.gameObject.SetActive(true);
		}

		protected override void FindSlot()
		{
			//	find all heroes
			for (int i = 0; i < Stage.Current.Heroes.Count; i++)
			{
				StageHero hero = Stage.Current.Heroes[i];
				Slot s = hero.ParentBlock.Slot;
				// Heroes whose block has no slot or a locked slot are skipped, and a block already
				// listed is not added again.
				if (null == s
					|| s.isLocked)
				{
					continue;
				}
				Block block = s.block;
				if (!CanChange(block))
				{
					continue;
				}
				if (!toAddLoad.Contains(block))
				{
					toAddLoad.Add(block);
				}
			}
		}

		protected override void OnAddLoad(int completeCount)
		{
			for (int i = 0; i < generated.Count; i++)
			{
				int block_index = generated[i];
				Block block = toAddLoad[block_index];
				block.AddMatchStreakBonus(loadCount, true, true);
			}
		}

		protected override void OnPlayVfx(int completeCount)
		{
			for (int i = 0; i < generated.Count; i++)
			{
				int block_index = generated[i];
				Block block = toAddLoad[block_index];
				PlayBlockVisual(Rank, block);
				// Only a block still at depth 0 is shifted, so repeated vfx passes do not stack;
				// example: z 0 becomes SkillScreenVfx on the first pass and stays there on later
				// passes.
				if (block.transform.position.z == 0)
				{
					block.transform.position += Vector3.forward * UIDepthDefinition.SkillScreenVfx;
				}
			}
		}
	}
}
