/*
 * Secret stairs that move the player between stages when touched. Stairs with the down id lead to
 * the secret stage in their properties: they start a timed transition and give the gimmick score
 * once per initialization. Any other id leads back to the main stage.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	// ======================================================================================= //
	public class BlockProps_BTY_SECRET_STAIRS : BlockProperties
	{
		public eStageId StageId { get; set; }
	}

	public class SecretStairsBlock : Block
	{
		// ======================================================================================= //
		public SpriteRenderer up;
		public SpriteRenderer down;

		private BlockProps_BTY_SECRET_STAIRS StairsProps {
			get { return (BlockProps_BTY_SECRET_STAIRS)Props; }
		}
		private bool LeadsToSecretStage {
			// Only the down-stairs id leads to a secret stage. Every other id leads back to the
			// main stage.
			get { return Id == BlockId.BBS_SECRET_STAIRS_DOWN; }
		}

		/// <summary>
		/// Set from the stairs' direction on Initialize and cleared after the first award, so
		/// repeated touches give the score only once.
		/// </summary>
		private bool addGimmickScore = false;

		// ======================================================================================= //
		public SecretStairsBlock() : base( BlockType.BTY_SECRET_STAIRS ) { }
		// ======================================================================================= //
		protected override void Awake()
		{
			base.Awake();
		}
		// ======================================================================================= //
		public override void Initialize( BlockId id, BlockProperties props )
		{
			props.isGimmick |= true;

			base.Initialize( id, props );

			IsMatchingEnabled = false;
			CanBeTakenByMonster = false;
			
			CanDrop = false;
			CanSwap = false;
			CanDrag = false;
			CanDetonate = false;
			// The stairs block dropping, swapping, dragging and detonating, but let other blocks
			// fall through them.
			AllowFallThrough = true;

			addGimmickScore = LeadsToSecretStage;

			// Only one of the two sprites is shown, matching the direction.
			up.gameObject.SetActive( !LeadsToSecretStage );
			down.gameObject.SetActive( LeadsToSecretStage );
		}
		// ======================================================================================= //
		public override void OnTouch()
		{
			base.OnTouch();

			eStageId stage = StairsProps.StageId;
			Open( stage );
		}
		// ======================================================================================= //
		public void Open( eStageId toStageId )
		{
			if( LeadsToSecretStage )
			{
				OpenToSecretStage(toStageId);
			}
			else
			{
				OpenToNormalStage();
			}
		}

		private void OpenToSecretStage( eStageId toStageId )
		{
			// With no target stage, the touch does nothing.
			if( toStageId == eStageId.NULL )
				return;

			var transition = ( StageTransitionElement )Stage.Current.AddElement( BlockPool.Instance.stageTransitionTemplate, Vector3.zero );
			transition.Setup( toStageId, cachedTransform.localPosition, false );
			// The transition is set to keep the play timer counting, carry over the time left from
			// this stage, and skip the intro and outro.
			transition.ForcePlayTimerCountdown = true;
			transition.UseFromStageTimeLeft = true;
			transition.SkipIntroOutro = true;

			if( addGimmickScore )
			{
				addGimmickScore = false;
				Stage.Current.AddGimmickScore( eGimmickId.GBS_SECRET_STAIRS_00 );
			}

			AudioUtils.FireCustomEvent( "StageSecretStairUnlock" );
		}

		private void OpenToNormalStage()
		{
			StageTransitionElement.Instance.ReturnToMainStage();
		}
	}
}
