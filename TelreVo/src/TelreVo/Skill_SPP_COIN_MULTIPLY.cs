/*
 * Pays extra coins for the next count jet matches while the skill is active. Activate reads count,
 * multiplier and base value, turns on board input and falling, and subscribes to the board's jet
 * event and the logic's group-removed event. It also starts a short intro that flashes the owner's
 * face and drops coins. Each jet batch decrements count, each removed group from the latest batch
 * pays coins, and the skill exits half a second after count reaches zero.
 */
using TelreVo.Game.Shared;
using UnityEngine;
using System.Collections.Generic;

namespace TelreVo
{
	public class Skill_SPP_COIN_MULTIPLY : Skill
	{
		private int count;

		private int multiplier;

		private int baseValue;

		private float delayToExit;

		private int rank;

		private float introTime;

		private SpriteRenderer face;
		private Transform faceTr;

		private List<Group> jetGroup = new List<Group>();

		private enum IntroState
		{
			Wait,

			Appear,

			Done
		}

		private IntroState state = IntroState.Done;

		public Skill_SPP_COIN_MULTIPLY(SkillProperties props, int level) : base(props, level)
		{
			// The face object is created once per skill instance at the skill effect depth, scaled
			// threefold, and kept hidden until the intro.
			faceTr = (GameObject.Instantiate(CharacterPool.Instance.baseHeroTemplate.gameObject, Vector3.forward * UIDepthDefinition.SkillScreenVfx, Quaternion.identity) as GameObject).transform;
			faceTr.gameObject.SetActive(true);
			faceTr.localScale = new Vector3(3, 3, 1);
			face = faceTr.GetComponentInChildrenFast<SpriteRenderer>();
			faceTr.gameObject.SetActive(false);
		}

		public override void Tick(float dt)
		{
			base.Tick(dt);
			if (this.delayToExit > 0.0f)
			{
				delayToExit -= dt;
				if (delayToExit <= 0.0f)
				{
					Deactivate();
				}
				return;
			}
			TickIntro(dt);
		}
		public override void Activate(int rank, HexCoord lastBlockHc)
		{
			if (IsActive)
			{
				return;
			}
			this.rank = rank;
			base.Activate(rank, lastBlockHc);
			this.count = GetParam(rank, 0).GetInt();
			this.multiplier = GetParam(rank, 1).GetInt();
			this.baseValue = GetParam(rank, 2).GetInt();

			this.face.sprite = SkillOwner.face.sprite;

			delayToExit = 0.0f;
			introTime = 0.0f;
			state = IntroState.Wait;

			Stage.Current.Board.InputEnabled = true;
			Stage.Current.Board.BlockFallingEnabled = true;
			Stage.Current.Board.BlockDropVelocity = 5500f;

			Hud.Instance.darkField.gameObject.SetActive(false);

			Stage.Current.Board.MatchGroupsJetEvent += OnMatchGroupsJet;

			// Removing before adding keeps a repeat activation from subscribing the handler twice.
			Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
			Stage.Current.Logic.GroupRemovedEvent += OnGroupRemoved;

			// Ranks 1, 2 and 3 show one, two and four screen-side anchors; other ranks show none.
			switch (rank)
			{
				case 1:
					PlayScreenSideVisual(rank, 50.0f, 0.0f, Anchor.BotCenter);
					break;
				case 2:
					PlayScreenSideVisual(rank, 50.0f, 0.0f, Anchor.BotCenter, Anchor.TopCenter);
					break;
				case 3:
					PlayScreenSideVisual(rank, 50.0f, 0.0f, Anchor.BotCenter, Anchor.TopCenter, Anchor.MidLeft, Anchor.MidRight);
					break;
			}
		}

		private bool OnGroupRemoved(Group group)
		{
			// Returns true only for a group from the most recent jet batch, and each such group
			// pays once.
			if (jetGroup.Count <= 0)
			{
				return false;
			}
			if (!jetGroup.Contains(group))
			{
				return false;
			}
			jetGroup.Remove(group);

			// Example: no jet targets, baseValue 20 and multiplier 3 give (0 + 20) * 3 - 10 = 50
			// coins.
			var reward = group.JetDamageTargets.Count > 0 ? (int)GameDefinitions.DEF_SNIPE_ATTACK_BONUS_BASE_COIN : 0;

			int coinCount = reward + baseValue;
			coinCount *= multiplier;
			coinCount -= 10;
			UIFlyingCoin.CreateCoinsFlyingToPos(Vector3.zero, Hud.Instance.coinsLabel.transform.position, coinCount);

			return true;
		}
		private void OnMatchGroupsJet(List<Group> groups)
		{
			if (!IsActive)
			{
				return;
			}

			// Groups from an earlier batch that have not been removed yet no longer pay.
			jetGroup.Clear();
			jetGroup.AddRange(groups);
			this.count--;
			UpdateHint(rank, count, baseValue);

			if (this.count <= 0)
			{
				delayToExit = 0.5f;
			}
		}

		protected override void Deactivate()
		{
			RemoveScreenBorderVisual();
			Stage.Current.Board.MatchGroupsJetEvent -= OnMatchGroupsJet;
			base.Deactivate();
		}

		private void TickIntro(float dt)
		{
			// Wait shows the face after one second, and Appear hides it half a second later and
			// drops count * multiplier * 50 coins, using count as it stands then; e.g. count 3 and
			// multiplier 2 give 300. Tick skips the intro while the exit timer runs.
			if (state == IntroState.Done)
			{
				return;
			}
			switch (state)
			{
				case IntroState.Wait:
					{
						introTime += dt;
						if (introTime > 1)
						{
							faceTr.gameObject.SetActive(true);
							introTime = 0f;
							state = IntroState.Appear;
						}
					}
					break;
				case IntroState.Appear:
					{
						introTime += dt;
						if (introTime > 0.5)
						{
							faceTr.gameObject.SetActive(false);
							introTime = 0f;
							state = IntroState.Done;

							UIFlyingCoin.CreateCoins(faceTr.position, this.count * this.multiplier * 50, false);
						}
					}
					break;
			}
		}
	}
}
