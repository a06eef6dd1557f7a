/*
 * Drives a treasure box on the stage board: it flies to a target position, then sits on a hex
 * until bombs wear its health down. Initialize subscribes OnBlockRemoved to the stage's block
 * removal event. Each removal at the treasure's hex, inside a group holding a bomb, costs one
 * life: it knocks the treasure into a run of hops away from the bomb, or at zero awards it and
 * ends the element. Tick steps the spawn flight and the hops through MoveTo, which keeps Hc and
 * the shadow in step with the box.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TelreVo
{
    using TelreVo.Game.Shared;

    public class StageTreasure : StageElement
    {
		/// <summary>
		/// Only Idle leaves the treasure unlocked; hits count in SpawnToTarget and Idle but are
		/// ignored during Move.
		/// </summary>
		private enum State
		{
			SpawnToTarget,
			Idle,
			Move,
		}

		private State state;
        public GameObject treasurePrefab;
        public GameObject starBurstFx;
        /// <summary>
        /// Remaining lives, starting at the stage rules' treasure maximum; shown by both the icon
        /// visual and the lives hint.
        /// </summary>
        private int hp;
        public UITreasureBoxIcon iconTreasureBox;
        public Transform shadow;
        public ex3DSprite getmeText;
        public exTextureInfo getmeEN;
        public exTextureInfo getmeJA;
        public UITextMeshShadow livesHint;

        public override bool IsLocked {
            get {
                return state != State.Idle;
            }
        }

        private Vector3 moveFrom;
        private Vector3 moveTo;
        /// <summary>
        /// Seconds elapsed on the current leg and its length: 1 second for the spawn flight, 0.1
        /// second per hop after a hit.
        /// </summary>
        private float moveTime;
        private float moveDuration;

        /// <summary>
        /// Hex direction of the current hop run, and hops left before the treasure may settle.
        /// </summary>
        private int moveDirIndex;
        private int blockMoveLeft;

        /// <summary>
        /// Set once the treasure is awarded; Tick returns it.
        /// </summary>
        private bool IsDone { get; set; }

        /// <summary>
        /// Expects args[0] to be the world position to fly to; the cast throws if it is missing or
        /// not a Vector3. Auto removal by tick is on only in a secret stage, and the subscription
        /// made here is undone in Shutdown or on the award.
        /// </summary>
        public override void Initialize(params object[] args)
        {
            base.Initialize();
            IsDone = false;

            gameObject.SetActive(true);
            
            PersistOnStageDone = true;
            AutoRemoveByTick = Stage.Current.Rules.IsSecretStage();

            hp = Stage.Current.Rules.GetTreasureMaxHealth();
            iconTreasureBox.SetVisual(hp);
            
            state = State.SpawnToTarget;
            moveFrom = transform.position;
            moveTo = (Vector3)args[0];
            moveDuration = 1.0f;

            AudioUtils.FireCustomEvent("TreasureAppear");
            
            Stage.Current.Logic.BlockRemovedEvent += OnBlockRemoved;

            if(GameData.Instance.currentLanguage == eLanguages.ja) {
                this.getmeText.textureInfo = getmeJA;
            } else {
                this.getmeText.textureInfo = getmeEN;
            }
        }

        /// <summary>
        /// Formats the localized template with the life count as its first format item.
        /// </summary>
        private void SetLivesHint(int lives) {
            string text = GameData.Instance.Localization.Get(eLocalizationId.SECRET_STAGE_LIVES_HINT_TEMPLATE);
            text = string.Format(text, lives);
            this.livesHint.SetText(text);
        }

        public override void Shutdown()
        {
            Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;
        }
        
        public override bool IsStage3CoreItem()
        {
            return true;
        }

        /// <summary>
        /// Idle needs no per-tick work, since hits arrive through OnBlockRemoved.
        /// </summary>
        public override bool Tick(float dt)
        {
            switch (state)
            {
                case State.SpawnToTarget:
                    // On arrival the treasure becomes hittable and shows its prompt and lives
                    // hint.
                    MoveTo(dt, () => {
                        state = State.Idle;
                        this.getmeText.gameObject.SetActive(true);

                        SetLivesHint(hp);
                    });
                    break;
                case State.Move:
                    // Each arrival uses up one hop. Once the count is spent, the treasure settles
                    // only on an unlocked slot whose block is in place, can detonate and has no
                    // characters. Otherwise it keeps hopping the same way, or in a random in-grid
                    // direction at the edge, so a draw of 12 means at least 12 hops.
                    MoveTo(dt, () =>
                    {
                        blockMoveLeft--;
                        if (blockMoveLeft <= 0)
                        {
                            Slot slot = Stage.Current.Board.GetSlot(Hc);
                            if (slot != null && !slot.isLocked && slot.block != null && slot.block.IsInPlace && slot.block.CanDetonate)
                            {
                                if (slot.block.Characters == null || slot.block.Characters.Count == 0)
                                {
                                    state = State.Idle;
                                    return;
                                }
                            }
                        }
                        HexCoord nextHc = HexUtils.GetNeighbour(Hc, moveDirIndex);
                        if (HexUtils.IsOutsideGrid(ref nextHc))
                        {
                            HexCoordToMoveTo();
                        }
                        else
                        {
                            moveFrom = moveTo;
                            moveTo = HexUtils.HexToWorld(ref nextHc);
                            moveTo.z = UIDepthDefinition.Treasure;
                        }
                    });
                    break;
            }

            return IsDone;
        }

        /// <summary>
        /// Only a removal at the treasure's own hex counts, and a group costs one life however many
        /// bombs it holds; the first bomb found sets the knockback origin. Groups without a bomb,
        /// and null groups, do nothing.
        /// </summary>
        private void OnBlockRemoved(Group group, Block block, DamageMetadata meta)
        {
            if (state == State.Move)
                return;

            HexCoord blockHc = HexUtils.WorldToHex(block.Position);
            if (blockHc != Hc)
                return;

            int damage = 0; // 한그룹에 여러개 단 폭탄소환기, 1 대미지
            Vector3 atkPos = Vector3.zero;
            if (group != null) {
                for (int i = 0; i < group.blocks.Count; ++i) {
                    BlockInfo info = group.blocks[i];
                    if (info == null) continue;
                    if (BombHelper.IsBomb(info.block.Type)) {
                        damage = 1;
                        atkPos = HexUtils.HexToWorld(ref info.hc);
                        break;
                    }
                }
            }
            else
            {
                // 오류로 인해 null인 경우가 있다. 빠르게 처리..
                return;
            }
            if(damage == 0) return;

            hp -= damage;
            SetLivesHint(hp);
            iconTreasureBox.SetVisual(hp);
            GameObject effectObj = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxSnipeHeroGlow, HexUtils.HexToWorld(blockHc.q, blockHc.r));
            effectObj.particleSystem.Play();

            // On defeat, auto removal is switched off and IsDone makes Tick report the treasure
            // finished.
            if (hp <= 0)
            {
                AutoRemoveByTick = false;
                Stage.Current.Logic.OnTreasureBoxAdded();
                AwardTreasure();

                //  보물상자가 터치 가능한 상태(10초동안?)에서 메인 스테이지로 교환되어도 이벤트가 먹지 않도록. 
                Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;
                IsDone = true;
            }
            else if (damage > 0)
            {
                // Knockback: hops away from the bomb at 0.1 seconds each, 10 to 19 of them, since
                // Random.Range with ints excludes its maximum.
                Vector3 dir = (transform.position - atkPos).normalized;
                HexCoordToMoveTo(HexUtils.WorldDirToHexDir(dir));
                moveDuration = 0.1f;
                blockMoveLeft = UnityEngine.Random.Range(10,20);
                state = State.Move;
            }
        }
        
        /// <summary>
        /// Flies a reward from the treasure to the HUD icon while input and the stage timer are
        /// held. The completion callback re-reads Stage.Current, so the secret score, HUD update
        /// and timer resume apply to whichever stage is current when the flight ends.
        /// </summary>
        private void AwardTreasure()
        {
            Stage stage = Stage.Current;
            
            Vector3 from = transform.position;
            Vector3 to = Hud.Instance.iconTreasureBox.transform.position;
            
            InputManager.Instance.Enabled = false;
            stage.Logic.SetPauseStageTimer(true);

            UIFlyingStageReward flying = Stage.Current.AddElement(treasurePrefab, to) as UIFlyingStageReward;
            flying.Play(UIFlyingStageReward.eRewardType.TREASURE, from, to, EasingType.Linear, false, false, 1.0f, 1.0f, () => {
                stage = Stage.Current;
                StageScore.Record record = stage.Logic.StageScore.RequestRecord();
                record.SetSecretScore((int)GameDefinitions.DEF_SCORE_TREASUREBOX_ADD_AMT, StageScore.eScoreSource.TreasureBoxGet);
                stage.SpawnScoreElement(record, transform.position);

                Hud.Instance.OnTreasureBoxAdded();
                InputManager.Instance.Enabled = true;
                stage.Logic.SetPauseStageTimer(false);
            });

            Stage.Current.Logic.OnTreasureAwarded();
            shadow.gameObject.SetActive(false);
        }


        /// <summary>
        /// Sets moveFrom and moveTo for the next hop. Given a direction, it uses that neighbour
        /// when it lies inside the grid; otherwise it draws from the six directions without repeats
        /// until a neighbour is inside, storing the choice in moveDirIndex.
        /// </summary>
        private void HexCoordToMoveTo(int dirIndex = -1)
        {
            HexCoord to = HexCoord.Zero;
            if (dirIndex >= 0)
            {
                moveDirIndex = dirIndex;
                to = HexUtils.GetNeighbour(Hc, moveDirIndex);
            }

            if (dirIndex < 0 || HexUtils.IsOutsideGrid(ref to))
            {
                List<int> dirs = new List<int>();
                for (int i = 0; i < 6; i++)
                    dirs.Add(i);

                do
                {
                    int dirListIndex = UnityEngine.Random.Range(0, dirs.Count);
                    moveDirIndex = dirs[dirListIndex];
                    to = HexUtils.GetNeighbour(Hc, moveDirIndex);
                    dirs.RemoveAt(dirListIndex);
                } while (HexUtils.IsOutsideGrid(ref to));
            }

            moveFrom = transform.position;
            moveTo = HexUtils.HexToWorld(ref to);
            moveTo.z = UIDepthDefinition.Treasure;
        }

        /// <summary>
        /// Accumulates time on the current leg and lerps from moveFrom to moveTo, keeping Hc on the
        /// hex under the box. For a 0.1 second hop, 0.05 seconds in puts it halfway. Once the time
        /// exceeds the duration, it snaps, resets the clock and calls OnReached, which may set up
        /// the next leg.
        /// </summary>
        private void MoveTo(float deltaTime, Action OnReached)
        {
            moveTime += deltaTime;

            if (moveTime > moveDuration)
            {
                moveTime = 0f;
                transform.position = moveTo;
                Hc = HexUtils.WorldToHex(transform.position);
                if(OnReached != null) OnReached();
                return;
            }

            transform.position = Vector3.Lerp(moveFrom, moveTo, (moveTime / moveDuration));
            Hc = HexUtils.WorldToHex(transform.position);

            UpdateShadow();
        }

        /// <summary>
        /// Shows the shadow only over a slot holding a block, at one unit of z below that block's
        /// z; it runs only on lerping frames, not on the arrival frame.
        /// </summary>
        private void UpdateShadow()
        {
            HexCoord hexCoord = HexUtils.WorldToHex(transform.position);
            Slot s = Stage.Current.Board.GetSlot(hexCoord);
            if (s == null || s.block == null)
            {
                if (shadow.gameObject.activeSelf)
                    shadow.gameObject.SetActive(false);
                return;
            }

            if (!shadow.gameObject.activeSelf)
                shadow.gameObject.SetActive(true);

            Vector3 pos = shadow.position;
            pos.z = s.block.transform.position.z - 1.0f;
            shadow.position = pos; 
        }
    }
}
