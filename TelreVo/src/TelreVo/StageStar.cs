/*
 * Shows a star reward that springs in at the HUD board anchor and is flown to the starstick meter
 * for its level, granting score and starstick progress. Initialize parents the star to the anchor
 * and chains two coroutines. ShakeScore sets the visible sprites and plays the appear sound, then
 * AnimateIn scales the star up and back down with VFX and calls AwardStarNew. AwardStarNew blocks
 * input and pauses the stage timer until the flying reward lands, and StarAwarded then updates the
 * meter. OnBlockRemoved, JetBurst and FlyToNextSlot form a hit path that counts unlockCount down
 * and moves the star to another slot, while Tick keeps the shadow under the star.
 */
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class StageStar : StageElement
    {
        public GameObject starAnchor;
        public GameObject starPrefabYellow;
        public GameObject starPrefabBlue;
        public GameObject starPrefabPurple;
        public GameObject starOutlinePrefab;
        public GameObject starBurstFx;

        public SpriteRenderer starSlimeFull;
        public SpriteRenderer StarSlimePartial;

        public SpriteRenderer starCase;
        public SpriteRenderer[] starLvl;

        public int level;

        public Transform shadow;

        private int unlockCount;
        private bool newStar;

        private GameObject appearVFX;
        private GameObject hoverVFX;
        private GameObject collectedVFX;

        private const float StartScale = 0.675f;

        /// <summary>
        /// This reports locked exactly while hoverJob is null.
        /// </summary>
        public override bool IsLocked { get { return null == hoverJob; } }
        bool IsDone { get; set; }

        bool hideShadow;

        Group previousJetGroup;

        private Job hoverJob;

        public override void Initialize(params object[] args)
        {
            // The base gets no arguments; args[0] is read below and must be a boxed int, or the
            // cast throws.
            base.Initialize(); //call base

            var stage = Stage.Current;

            IsDone = false;
            gameObject.SetActive(true);
            PersistOnStageDone = true;
            AutoRemoveByTick = false;
            // Starting hidden keeps UpdateShadow from showing a shadow until ShakeScore clears the
            // flag.
            hideShadow = true;

            level = (int) args[0];
            newStar = true;

            var anchor =
                (stage.Rules.IsSecretStage()) ?
                    Hud.Instance.boardAnchor2Animator.transform : Hud.Instance.boardAnchorAnimator.transform;

            transform.parent = anchor;
            transform.localPosition = Vector3.zero - Vector3.forward * UIDepthDefinition.IceBreakParticle;

            // ShakeScore runs first and starts AnimateIn only at its end, so the sprites and sound
            // are set before any scaling.
            JobManager.CreateAndStart(ShakeScore(level, AnimateIn()));
        }

        public override bool IsStage3CoreItem()
        {
            return true;
        }

        private IEnumerator ShakeScore(int level, IEnumerator next)
        {
            // Initialize sets newStar to true before this job starts, so on that path the
            // first-level sprite is shown.
            if(newStar)
            {
                starLvl[0].gameObject.SetActive(true);
            }
            else
            {
                starCase.gameObject.SetActive(true);
            }
            starSlimeFull.gameObject.SetActive(false);
            StarSlimePartial.gameObject.SetActive(false);
            hideShadow = false;
            AudioUtils.FireCustomEvent("StarAppear");
            yield return JobManager.CreateAndStart(next);
        }

        IEnumerator AnimateIn()
        {
            var tmpPos = Vector3.zero;
            tmpPos.z = UIDepthDefinition.IceBreakParticle;
            // This overrides the local placement from Initialize with the world origin at the
            // IceBreakParticle depth, starting from 0.2 scale.
            transform.localScale = new Vector3(0.2f, 0.2f, 1f);
            transform.position = tmpPos;

            var vfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxSkillCharged, transform.position);
            vfx.particleSystem.Play();

            appearVFX = (GameObject)Instantiate(Hud.Instance.starAppearVFX);
            appearVFX.transform.parent = transform;
            appearVFX.transform.localPosition = Vector3.forward * 16f;
            appearVFX.transform.localScale = Vector3.one;

            // The star grows to 1.5 over 0.5 s, and the coroutine waits for that to finish.
            yield return JobManager.Instance.StartCoroutine(
                JobManager.Create(
            GuiHelper.ScaleTo(gameObject, new Vector3(1.5f,1.5f,1f), 0.5f, EasingType.Quadratic, true, true)).startAsCoroutine());

            // This is not awaited: after 1.5 s it stops emission on the appear particles,
            // alongside the 1.5 s shrink below, so they can taper off before the release.
            JobManager.CreateAndStart(GuiHelper.WaitForThenAction(1.5f, () =>
            {
                if (appearVFX != null)
                {
                    var particles = appearVFX.GetComponentsInChildren<ParticleSystem>();
                    if (particles != null && particles.Length > 0)
                    {
                        for (var i = particles.Length - 1; i >= 0; i--)
                        {
                            particles[i].enableEmission = false;
                        }
                    }
                }
            }));

            // The star shrinks back to StartScale (0.675) over 1.5 s.
            yield return JobManager.Instance.StartCoroutine(
                JobManager.Create(
            GuiHelper.ScaleTo(gameObject, new Vector3(StartScale, StartScale, 1f), 1.5f, EasingType.Quadratic, true, true)).startAsCoroutine());

            if (appearVFX != null)
            {
                appearVFX.GetComponent<OnParticleEndDelete>().ManualRelease();
            }

            hoverVFX = (GameObject)Instantiate(Hud.Instance.starWaitVFX);
            hoverVFX.transform.parent = transform;
            hoverVFX.transform.localPosition = Vector3.one;

            // The flight to the meter starts right away, and IsDone becomes true, so Tick reports
            // done from then on.
            AwardStarNew();

            // Removing a handler that was never added is harmless for a C# event.
            Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;

            IsDone = true;
        }

        public override void Shutdown()
        {
            Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;
        }

        public override bool Tick(float dt)
        {
            UpdateShadow();
            return IsDone;
        }

        void OnBlockRemoved(Group group, Block block, DamageMetadata meta)
        {
            var blockHc = HexUtils.WorldToHex(block.Position);

            if (blockHc != Hc)
            {
                return;
            }

            // Several blocks removed by one group on this cell count as one hit; only the last
            // group is remembered, so groups A, B, A count three times.
            if (group == previousJetGroup)
            {
                return;
            }

            previousJetGroup = group;

            // With unlockCount at 3, a hit makes it 2 (full slime swapped for partial), the next
            // makes it 1 (partial hidden), and one more makes it 0 and finishes.
            unlockCount--;

            var vfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxSnipeHeroGlow,
                HexUtils.HexToWorld(blockHc.q, blockHc.r));
            vfx.particleSystem.Play();

            // The number of hero blocks in the group is passed as the first argument of the hit
            // shake.
            var movable = group.CountBlockType(BlockType.BTY_HERO);

            animation.Stop();
            // Animation is stopped and the anchor reset so the shake starts from rest.
            starAnchor.transform.localPosition = Vector3.zero;

            if (unlockCount > 0)
            {
                var shake = JobManager.CreateAndStart(GuiHelper.GenericElementHitShake(movable, transform, () =>
                {
                    vfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxLockBlockRemove,
                        transform.position - Vector3.forward*100f, transform);
                    vfx.particleSystem.Play();

                    switch (unlockCount)
                    {
                        case 2:
                            starSlimeFull.gameObject.SetActive(false);
                            StarSlimePartial.gameObject.SetActive(true);
                            break;
                        case 1:
                            StarSlimePartial.gameObject.SetActive(false);
                            break;
                    }
                }));

                // The jet and the move to the next slot are attached as a child job of the shake,
                // with JetBurst starting FlyToNextSlot at its end.
                shake.createAndAddChildJob(JetBurst(FlyToNextSlot()));
            }
            else
            {
                Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;

                IsDone = true;
            }
        }

        /// <summary>
        /// Over about one second of frame time, eases the star 350 units up using sin(time·π/2) and
        /// turns it through -360°; at time 0.5, t ≈ 0.707, so it is about 247 units up at about
        /// -255°.
        /// </summary>
        IEnumerator JetBurst(IEnumerator next)
        {
            animation.Stop();

            float time = 0f;
            float start = transform.position.y;
            Vector3 setter = transform.position;
            setter.z = UIDepthDefinition.DeadMonster;
            transform.localPosition = Vector3.zero;
            // The shadow stays hidden while the star is in the air.
            hideShadow = true;

            while (time < 1f)
             {
                 time += Time.deltaTime;

                 float t = Mathf.Sin(time * Mathf.PI * 0.5f);

                 float y = Mathf.Lerp(start, start + 350f, t);

                setter.y = y;
                transform.position = setter;

                float angle = Mathf.Lerp(0f, -360f, t);
                transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);

                yield return new WaitForEndOfFrame();
            }

            transform.localRotation = Quaternion.identity;
            // Rotation and scale are restored to the resting StartScale pose before the next step.
            transform.localScale = Vector3.one * StartScale;
            hideShadow = false;

            yield return JobManager.CreateAndStart(next);
        }

        IEnumerator FlyToNextSlot()
        {
            animation.Stop();

            // Hits are ignored during the flight; the landing callback recomputes Hc from the new
            // position and then resubscribes, so later hits match the new cell.
            Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;

            yield return JobManager.Instance.StartCoroutine(
                JobManager.Create(GuiHelper.FlyToNextSlot(gameObject, 5, 0.002f, () =>
                    {
                        Hc = HexUtils.WorldToHex(transform.position);

                        Stage.Current.Logic.BlockRemovedEvent += OnBlockRemoved;
                    })).startAsCoroutine());

            starAnchor.transform.localPosition = Vector3.zero;
            animation.Play();
        }

        void AwardStarNew()
        {
            var stage = Stage.Current;
            // Input and the stage timer stay blocked until the reward's completion callback
            // re-enables them.
            InputManager.Instance.Enabled = false;
            stage.Logic.SetPauseStageTimer(true);

            var start = transform.position;
            // level indexes starstickSprites, so it must be within that array.
            var finish = Hud.Instance.starstickGroup.starstickSprites[level].transform.position;

            var stageElement = Stage.Current.AddElement(starPrefabYellow, start) as UIFlyingStageReward;

            stageElement.Play(UIFlyingStageReward.eRewardType.STAR, start, finish, EasingType.Linear, false, false, 1f, 1f, () =>
                {
                    // Stage.Current is read again inside the callback rather than kept from the
                    // start of the flight.
                    stage = Stage.Current;

                    AwardScore(stageElement.gameObject.transform.position);
                    StarAwarded();
                    InputManager.Instance.Enabled = true;
                    stage.Logic.SetPauseStageTimer(false);
                },
                null);
        }

        /// <summary>
        /// Stops the hover particles, spawns a yellow or outline copy of the star, shakes and
        /// oscillates it, awards score, then sends it to the meter while shrinking it and marks the
        /// copy done.
        /// </summary>
        IEnumerator AwardStar(int intervalCount)
        {
            if (hoverVFX != null)
            {
                var hoverPart = hoverVFX.GetComponentsInChildren<ParticleSystem>();
                if (hoverPart != null && hoverPart.Length > 0)
                {
                    for (int i = hoverPart.Length - 1; i >= 0; i--)
                    {
                        hoverPart[i].enableEmission = false;
                    }
                }
            }

            animation.Stop();

            Vector3 position = transform.position;
            UIStageElement uiStageElement = null;

            if(!newStar)
            {
                uiStageElement =
                        Stage.Current.AddElement(starOutlinePrefab, position) as UIStageElement;
            }
            else
            {
                uiStageElement =
                        Stage.Current.AddElement(starPrefabYellow, position) as UIStageElement;
            }

            uiStageElement.gameObject.transform.localScale *= 1.5f;

            var pos = uiStageElement.gameObject.transform.position;
            pos.z = UIDepthDefinition.IceBreakParticle;
            uiStageElement.gameObject.transform.position = pos;


            uiStageElement.elementVisual.SetActive(true);

            yield return JobManager.Instance.StartCoroutine(
                GuiHelper.GenericElementHitShake(intervalCount, uiStageElement.transform, null));

            var finish = Hud.Instance.starstickGroup.starstickSprites[level].transform.position;
            finish.z = UIDepthDefinition.StageStarstick;

            // After the shake, the copy is set to a fixed scale of 2 regardless of the earlier
            // 1.5× change.
            uiStageElement.transform.localScale = Vector3.one * 2f;

            JobManager.CreateAndStart(GuiHelper.WaitForThenAction(0.5f, () =>
                {
                    collectedVFX = (GameObject)Instantiate(Hud.Instance.starGetVFX);
                    collectedVFX.transform.parent = uiStageElement.transform;
                    collectedVFX.transform.localPosition = Vector3.one + Vector3.forward * 50f;
                    collectedVFX.transform.localScale = Vector3.one;
                }));

            yield return JobManager.Instance.StartCoroutine(
                JobManager.Create(
                    GuiHelper.Oscillate(uiStageElement.gameObject, 0.9f, 1f, -1f, 150f)).startAsCoroutine());

            AwardScore(uiStageElement.gameObject.transform.position);

            // The move is not awaited; it runs for 0.5 s while the awaited 0.3 s shrink finishes
            // first.
            JobManager.CreateAndStart(GuiHelper.TranslateTo(uiStageElement.gameObject, finish, 0.5f));

            yield return JobManager.Instance.StartCoroutine(
                JobManager.Create(
                    GuiHelper.ScaleTo(uiStageElement.gameObject, new Vector3(0.5f, 0.5f, 1f), 0.3f, EasingType.Quadratic, false, true)).startAsCoroutine());

            uiStageElement.state = UIStageElement.State.done;

            StarAwarded();

            yield return null;
        }

        void StarAwarded()
        {
            Stage stage = Stage.Current;

            var meter = Hud.Instance.starstickGroup.starstickSprites[level];

            ObjectPool.Instance.SpawnObject(starBurstFx, meter.transform.position - Vector3.forward);
            meter.animation.Play();

            // A new star fills the meter to the maximum; otherwise the count rises by one and is
            // clamped, so 4 of 5 becomes 5, and 5 stays 5.
            if (newStar)
            {
                stage.StarStickCount = stage.Logic.MaxStarStickCount;
            }
            else
            {
                stage.StarStickCount = Mathf.Clamp(stage.StarStickCount + 1, 0,
                                                   stage.Logic.MaxStarStickCount);
            }

            // level is zero-based here, while stage logic receives the one-based value.
            stage.Logic.OnStarStickUnlocked(level + 1);

            Stage.Current.Logic.OnStarAwarded();
        }

        void AwardScore(Vector3 position)
        {
            Stage stage = Stage.Current;

            var record = stage.Logic.StageScore.RequestRecord();
            // The fixed starstick amount is recorded as secret score under the StarStickGet
            // source.
            record.SetSecretScore((int) GameDefinitions.DEF_SCORE_STARSTICK_ADD_AMT,
                                  StageScore.eScoreSource.StarStickGet);

            stage.SpawnScoreElement(record, position);
        }

        void UpdateShadow()
        {
            var hc = HexUtils.WorldToHex(transform.position);
            var slot = Stage.Current.Board.GetSlot(hc);

            // If the slot is null, or the slot has no block
            if (null == slot || null == slot.block || hideShadow)
            {
                // Then turn off the shadow
                if (shadow.gameObject.activeSelf)
                {
                    shadow.gameObject.SetActive(false);
                }

                return;
            }

            // Otherwise, turn on the shadow
            if (shadow.gameObject.activeSelf == false)
            {
                shadow.gameObject.SetActive(true);
            }

            // Only depth changes: the shadow sits one unit below the block's z, and its x and y
            // stay as they are.
            var position = shadow.position;
            var slotPos = slot.block.transform.position;
            position.z = slotPos.z - 1f;

            shadow.position = position;
        }
    }
}
