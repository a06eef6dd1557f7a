/*
 * Adds the Time parameter to the ClearedBlockCount of the first group in every jet match while
 * active, with falling and input on and a yellow background tint. The constructor builds a graphic
 * number and a plus sprite, both hidden. Once animTime has passed duration while the number is
 * visible, Tick starts a 1-second exit countdown that ends in Deactivate, which restores the tint,
 * hides both visuals and unhooks the match event.
 */
using UnityEngine;
using TelreVo.Game.Shared;
using System.Collections.Generic;


namespace TelreVo
{
	// Increase block matched count 
	public partial class Skill_SPP_JET_INCREASE_BLOCK_COUNT : Skill
	{
		private int count;
		private UIGraphicNumber number;
		/// <summary>
		/// Starting far above duration means the exit check passes as soon as the number is
		/// visible.
		/// </summary>
		private float animTime = 999999;
		private float duration = 0.5f; // seconds
		private float delayExit;

		private ex3DSprite plusImage;

		public Skill_SPP_JET_INCREASE_BLOCK_COUNT(SkillProperties props, int level)
			: base(props, level)
		{
			this.number = (UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI/Stage/GraphicNumber")) as GameObject).GetComponent<UIGraphicNumber>();
			this.number.SetNumberType(UIGraphicNumber.NumberType.Block, false);
			this.number.SetNumber(0);
			this.number.SetActive(false);

			this.plusImage = UnityEngine.Object.Instantiate(this.number.item) as ex3DSprite;
			this.plusImage.textureInfo = this.number.atlas.GetTextureInfoByName("Puzzle_layout_LOAD_+");
			this.plusImage.customSize = true;
            this.plusImage.width = 50;
            this.plusImage.height = 50;
		}

		public override void Activate(int rank, HexCoord lastBlockHc)
		{
			base.Activate(rank, lastBlockHc);
			this.count = GetParam(rank, (int)Skill_SPP_JET_INCREASE_BLOCK_COUNT.Param.Time).GetInt();
			// Paired with the unsubscribe in Deactivate.
			Stage.Current.Board.MatchGroupsJetEvent += OnMatchGroupsJet;
			Stage.Current.Board.InputEnabled = true;
			Stage.Current.Board.BlockFallingEnabled = true;
			Stage.Current.Board.BlockDropVelocity = 5500f; // Slightly faster, a little bit danger
			Hud.Instance.darkField.gameObject.SetActive(false);
			TintBackground(Color.yellow);
		}

		private void OnMatchGroupsJet(List<Group> groups)
		{
			// The event list must hold at least one group, and only the first gets the bonus. With
			// Time 2, a group that cleared 3 blocks counts as 5.
			groups[0].ClearedBlockCount += count;
		}

		protected override void Deactivate()
		{
			TintBackground(Color.white);
			this.plusImage.gameObject.SetActive(false);

			this.number.SetActive(false);
			Stage.Current.Board.MatchGroupsJetEvent -= OnMatchGroupsJet;
			base.Deactivate();
		}

		public override void Tick(float dt)
		{
			base.Tick(dt);
			// During the exit countdown nothing else runs, and Deactivate fires once when it
			// reaches zero.
			if (delayExit > 0)
			{
				delayExit -= dt;
				if(delayExit <= 0)
				{
					Deactivate();
				}
				return;
			}

			if (animTime >= duration && this.number.gameObject.activeSelf && IsActive)
			{
				//the vfx is end now just wait some time and really close it
				this.delayExit = 1f;
				return;
			}

			animTime += dt;
		}
	}
}
