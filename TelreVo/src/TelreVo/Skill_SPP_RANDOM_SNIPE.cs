/*
 * Runs a sniping skill in two phases. After activation, crosshairs circle the screen edges while
 * board input and matching stay on. The first accepted player match yields one of six element
 * block ids, which picks the attacking hero template, stops the circling, locks input and splits
 * the shot count across monsters. TickFunction then walks the target list round-robin. It slides
 * crosshair 0 onto each target for one second before trying one snipe, and starts a half-second
 * exit once the list empties. The match subscription made in ActivateFunction is removed in
 * Deactivate.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class Skill_SPP_RANDOM_SNIPE : Skill
    {
        /// <summary>
        /// Snipes left for this activation, read from rank parameter 0; it drops by one per shot
        /// and is shown through UpdateHint.
        /// </summary>
        private int count;
        /// <summary>
        /// Positive while the skill winds down; TickFunction counts it to zero, then calls
        /// Deactivate, and skips all other work meanwhile.
        /// </summary>
        private float delayToExit;
        /// <summary>
        /// Seconds left of the current crosshair approach; it is reset to 1 after each approach, so
        /// every target gets a one-second lock-on before a hit is tried.
        /// </summary>
        private float delayPerWait;

        /// <summary>
        /// True from activation until OnGroupBlocksRemoved accepts a match; while true the
        /// crosshairs orbit and nothing is sniped.
        /// </summary>
        private bool isWaitingForJet;
        /// <summary>
        /// Index into snipableTargets of the target being approached; it advances modulo the list
        /// length after a shot or a removal.
        /// </summary>
        private int snipeId;
        /// <summary>
        /// Planned shots per monster, built in OnGroupBlocksRemoved; an entry leaves when its count
        /// reaches 0 or its monster dies.
        /// </summary>
        private List<SnipeTarget> snipableTargets = new List<SnipeTarget>();

        /// <summary>
        /// Monsters of the triggering group that were in the BitchSlapped state; they are given
        /// shots before any other monster.
        /// </summary>
        private List<StageMonster> snipedTargets = new List<StageMonster>();
        private StageHero attackHero;
        /// <summary>
        /// Total block count of the triggering group, multiplied into every snipe's damage.
        /// </summary>
        private int attackBlockCount;

        /// <summary>
        /// Pooled crosshair transforms, one per rank; only slot 0 is kept past the trigger and used
        /// for aiming.
        /// </summary>
        private Transform[] targetCrossHair = new Transform[3];
        /// <summary>
        /// Time spent on the current edge of the orbit; it wraps to 0 after crossHairDuration.
        /// </summary>
        private float crossHairTime;
        private float crossHairDuration = 1.0f;

        /// <summary>
        /// Group put into every snipe's DamageMetadata; it is enabled when built and disabled in
        /// Deactivate.
        /// </summary>
        private Group attackGroup;

        /// <summary>
        /// Screen corners in orbit order (bottom-left, bottom-right, top-right, top-left), filled
        /// in ActivateFunction.
        /// </summary>
        private Anchor[] cornerAnchor = new Anchor[4];
	    /// <summary>
	    /// Per-crosshair index into cornerAnchor of the edge being travelled; it starts at -i and
	    /// is normalised by InterpPos.
	    /// </summary>
	    private int[] cornerId = new int[3];

        public Skill_SPP_RANDOM_SNIPE(SkillProperties props, int level)
            :base(props, level)
        {

        }

        /// <summary>
        /// Pairs a monster with the number of snipes still planned for it.
        /// </summary>
        class SnipeTarget
        {
            public StageMonster target;
            public int count;
        }

        private static readonly Color darken = new Color(0.3f, 0.3f, 0.3f, 1.0f);

        /// <summary>
        /// Per frame, in priority order: the exit countdown, the orbit phase, the empty-list exit,
        /// the one-second approach, then one shot attempt. Each branch returns, so only one runs
        /// per frame.
        /// </summary>
        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);

            if (delayToExit > 0)
            {
                delayToExit -= dt;

                if (delayToExit <= 0.0f)
                {
                    Deactivate();                   
                }

                return;
            }

            if (isWaitingForJet)
            {
                crossHairTime += dt;
                // On the frame an edge is finished, t exceeds 1, and InterpPos moves each
                // crosshair onto the next edge with t minus 1 before crossHairTime is reset below.
                float t = crossHairTime / crossHairDuration;
                for (int i = 0; i < Rank; i++)
                {
	                // cornerId is passed by ref so InterpPos can store the advanced edge index.
	                targetCrossHair[i].position = this.InterpPos (t, ref this.cornerId[i]);
                }

		        if (crossHairTime > crossHairDuration) {
			        crossHairTime = 0;
                    AudioUtils.FireCustomEvent("SkillLockOn00");
		        }

                return;
            }

            if (snipableTargets.Count == 0)
            {
                // Starts the half-second exit once every planned shot is spent or every target has
                // been dropped.
                delayToExit = 0.5f;
                return;
            }

            // 아직 발사하지 않은 적 중에서 현재 타겟 선정
            SnipeTarget todo = snipableTargets[snipeId];

            // 적 위치로 십자선을 이동시킨다.
		    if (Mathf.Approximately(delayPerWait, 1.0f)) {
                // The lock-on sound plays only on the first frame of an approach, while
                // delayPerWait still holds its reset value of 1.
                AudioUtils.FireCustomEvent("SkillLockOn01");
            }

            if (delayPerWait > 0.0f)
            {
                delayPerWait -= dt;

                Vector3 pos = targetCrossHair[0].position;
                Vector3 targetPos = todo.target.transform.position; 
                targetPos.z = pos.z = UIDepthDefinition.SkillScreenVfx;
                // The factor rises from 0 toward 1 as delayPerWait drains, and the crosshair's
                // current position is the start each frame, so it eases onto the target and
                // arrives when delayPerWait reaches 0; both points are pinned to the skill VFX
                // depth.
                targetCrossHair[0].position = Vector3.Lerp(pos, targetPos, 1.0f - delayPerWait / (1.0f));

                return;
            }

            // Reset before the death and fire checks, so the next target, or a retry of this one,
            // gets a fresh one-second approach.
            delayPerWait = 1.0f;

            // 이미 죽은 타겟일 경우 제거
            if (todo.target.IsDead)
            {
                // A dead target's unspent shots are shared among the rest: remain / count each,
                // then any leftover goes to the last entry. For example, 5 shots over 2 targets
                // gives 2 and 3, and 1 shot over 3 targets gives 0, 0 and 1.
                int remain = todo.count;
                snipableTargets.RemoveAt(snipeId);
		        // With no targets left there is nothing to share; the next tick sees the empty
		        // list and starts the exit.
		        if (snipableTargets.Count == 0) {
			        return;
		        }

                snipeId = (snipeId+1) % snipableTargets.Count;
                int perTargetRemain = remain / snipableTargets.Count;
                for (int j = 0; j < snipableTargets.Count && remain > 0; j++)
                {
                    int sendAmount = Mathf.Min(remain, perTargetRemain);
                    remain -= sendAmount;
                    snipableTargets[j].count += sendAmount;
                }
		        if (remain > 0) {
	                snipableTargets[snipableTargets.Count-1].count += remain;
		        }

                return;
            }

            // 아직 살아 있다면 최종 저격, 만약 다른 유닛이 활성화 되어 있다면 공격하지 않는다.
            int targetListCount = 0;
            // A shot fires only when no hero is busy, the monster is idle and a hero was chosen;
            // otherwise nothing is spent and the same target is retried after another one-second
            // approach.
            for (int i = 0; i < Stage.Current.Heroes.Count; i++) {
                StageHero hero = Stage.Current.Heroes[i];
                if (hero.IsIdle == false) ++targetListCount;
            }
		    if (todo.target.state == StageMonster.State.Idle && attackHero != null && targetListCount == 0){
                DamageMetadata damageMetadata = new DamageMetadata()
                {
                    Id = System.Guid.NewGuid().ToString(),
                    Source = DamageSource.SNIPE,
                    AttackGroup = attackGroup,
                };

                // Damage is the hero template's attack power against this monster times the
                // triggering group's block count; for example, 120 power and a 5-block group deal
                // 600.
                float damage = attackHero.CalculateAttackPower(todo.target) * attackBlockCount;
                // The hit is reported as coming from 100 units below the target's position.
                todo.target.OnDamage(attackHero, damage, todo.target.Position - Vector3.up*100.0f, damageMetadata);
                todo.target.BitchSlap(0, null, HexUtils.WorldToHex(todo.target.Position));

                BoardVfx.Instance.cameraShake.Shake(50, 0.5f);

                // The rank's block visual is spawned at the target's position at the skill VFX
                // depth.
                Transform tmpObject = this.SpawnBlockVisual(Rank).transform;
                Vector3 pos = todo.target.Position;
                pos.z = UIDepthDefinition.SkillScreenVfx;
                tmpObject.position = pos;
                AudioUtils.FireCustomEvent("BlockCrack");
                AudioUtils.FireCustomEvent("RankResultOvertake1");
                AudioUtils.FireCustomEvent("BlockBreakMoreThanFour", 0.4f);
                AudioUtils.FireCustomEvent("LockBlockSplode", 0.4f);
                AudioUtils.FireCustomEvent("BlockTapDark", 0.4f);

                // The skill's count and the target's own count both drop by one per shot; the
                // target leaves the list when its own count reaches 0.
                --count;
                UpdateHint(Rank, count);

                --todo.count;
                if (todo.count == 0)
                {
                    snipableTargets.RemoveAt(snipeId);
                }

		        if (snipableTargets.Count == 0) {
			        return;
		        }
                // Round-robin: the next tick aims at the following entry, wrapping to 0.
                snipeId = (snipeId+1) % snipableTargets.Count;
	        }
        }

        /// <summary>
        /// Prepares the orbit phase: it spawns Rank crosshairs from slot 3 of the rank's visual
        /// template, reads the shot count, darkens the background and re-enables board input and
        /// matching so the player can make the triggering match.
        /// </summary>
        protected override void ActivateFunction()
        {
            base.ActivateFunction();

            GameObject ttt = VisualTemplate[Rank][3];
            for (int i = 0; i < Rank; i++)
            {
                targetCrossHair[i] = ObjectPool.Instance.SpawnObject(ttt, Vector3.forward * UIDepthDefinition.SkillScreenVfx, null, null).transform;
                targetCrossHair[i].particleSystem.Play();
				// Starting at -i puts the crosshairs on different edges: 0, -1 and -2 become edges
				// 0, 3 and 2 in InterpPos.
				cornerId[i] = -i;
            }

            count = GetParam(Rank, 0).GetInt();
            delayToExit = 0.0f;
            delayPerWait = 1.0f;
            isWaitingForJet = true;
            attackHero = null;

            this.TintBackground(darken);
            Stage.Current.Board.InputEnabled = true;
            Stage.Current.Logic.IsBlockMatchingEnabled = true;
            Hud.Instance.darkField.gameObject.SetActive(false);

            // This is the trigger for the sniping phase; Deactivate removes the handler.
            Stage.Current.Logic.GroupBlocksRemovedEvent += OnGroupBlocksRemoved;

            LoadAnchor();
            this.cornerAnchor[0] = Anchor.BotLeft;
            this.cornerAnchor[1] = Anchor.BotRight;
            this.cornerAnchor[2] = Anchor.TopRight;
            this.cornerAnchor[3] = Anchor.TopLeft;
            AudioUtils.FireCustomEvent("SkillLockOn00");
        }

        /// <summary>
        /// Accepts only the first player-made match while waiting, finds its element block id and
        /// hero, and plans the shots.
        /// </summary>
        void OnGroupBlocksRemoved(Group group, int removedCount)
        {
            if (isWaitingForJet == false) return;
            // Groups flagged isAutoMatch never trigger; because isWaitingForJet is cleared below,
            // later groups are ignored.
            if (group.isAutoMatch == true) return;

            BlockId blockId = group.id;
            // A group without its own id takes the Id2 of its first block that has one of the six
            // listed element ids; empty slots and other ids are skipped.
            if (blockId == BlockId.NULL)
            {
                for (int i = 0; i < group.blocks.Count; i++)
                {
                    Block block = group.blocks[i].block;
                    if (null == block) {
                        continue;
                    }

                    switch(block.Id2) {
                    case BlockId.BBS_FIRE:
                    case BlockId.BBS_TREE:
                    case BlockId.BBS_WATER:
                    case BlockId.BBS_FRIEND:
                    case BlockId.BBS_DARK:
                    case BlockId.BBS_LIGHT:
                        blockId = block.Id2;
                        break;
                    default:
                        continue;
                    }
                    if (blockId != BlockId.NULL) {
                        break;
                    }
                }
            }
            if (blockId == BlockId.NULL)
            {
                return;
            }

            // If the id has no main hero template, the skill keeps waiting for another match.
            attackHero = CharacterPool.Instance.GetHeroTemplate(blockId, CharacterRole.Main);
            if (attackHero == null)
            {
                return;
            }

            isWaitingForJet = false;
            Stage.Current.Board.InputEnabled = false;
            // Crosshairs from index 1 up are released; slot 0 stays as the aiming reticle.
            for (int i = 1; i < targetCrossHair.Length; i++)
            {
                if (targetCrossHair[i] == null) continue;
                ObjectPool.Instance.ReleaseObject(targetCrossHair[i].gameObject);
                targetCrossHair[i] = null;
            }

            snipedTargets.Clear();
            snipableTargets.Clear();
            snipeId = 0;

            attackBlockCount = group.TotalBlockCount;

            attackGroup = new Group { isEnabled = true };

            for (int i = 0; i < group.Targets.Count; i++)
            {
                StageMonster target = (StageMonster)group.Targets[i];
                if (target.state == StageMonster.State.BitchSlapped && !snipedTargets.Contains(target) ) 
                {
                    snipedTargets.Add(target);
                }
            }

            // Shots are dealt at ceil(count / monster count) each, first to BitchSlapped group
            // targets, then to other live monsters in stage order. For example, 5 shots and 3
            // monsters gives 2 per monster, so the split is 2, 2 and 1. Dead monsters still count
            // in the divisor.
            int remain = count;
            int perTargetRemain = Mathf.CeilToInt((float)remain / (float)Stage.Current.Monsters.Count);

            // 이번 공격에 약점을 공격한 대상만 포함
            if (snipedTargets.Count > 0)
            {
                for (int i = 0; i < snipedTargets.Count && remain > 0; i++)
                {
                    int sendAmount = Mathf.Min(remain, perTargetRemain);
                    remain -= sendAmount;

                    SnipeTarget todo = new SnipeTarget();
                    todo.target = snipedTargets[i];
                    todo.count = sendAmount;
                    snipableTargets.Add(todo);
                }
            }

            // 전체 마리수에서 저격수
            if (remain > 0)
            {
                for (int i = 0; i < Stage.Current.Monsters.Count && remain > 0; i++)
                {
                    StageMonster target = Stage.Current.Monsters[i];
                    // Monsters already planned as BitchSlapped targets and dead monsters get no
                    // share here.
                    if( snipedTargets.Contains(target) == true ) continue;
                    if (target.IsDead) continue;

                    int sendAmount = Mathf.Min(remain, perTargetRemain);
                    remain -= sendAmount;
                        
                    SnipeTarget todo = new SnipeTarget();
                    todo.target = target;
                    todo.count = sendAmount;
                    snipableTargets.Add(todo);
                }
            }
        }

        /// <summary>
        /// Disables the snipe group, restores the background tint, releases the remaining
        /// crosshairs and unsubscribes before the base cleanup.
        /// </summary>
        protected override void Deactivate()
        {
            if (attackGroup != null)
            {
                attackGroup.isEnabled = false;
            }

            this.TintBackground(Color.white);
            for (int i = 0; i < targetCrossHair.Length; i++)
            {
                if (targetCrossHair[i] == null) continue;
                ObjectPool.Instance.ReleaseObject(targetCrossHair[i].gameObject);
                targetCrossHair[i] = null;
            }
            
            Stage.Current.Logic.GroupBlocksRemovedEvent -= OnGroupBlocksRemoved;
            base.Deactivate();
        }

        /// <summary>
        /// Turns an edge index and progress into a screen point. It normalises id to 0–3, and when
        /// t passes 1 it moves to the next corner with t reduced by 1. It then lerps between the
        /// two corner anchors, each pulled 100 units inward. For example, id 0 with t 0.5 gives the
        /// midpoint between the inset bottom-left and bottom-right corners.
        /// </summary>
        Vector3 InterpPos(float t, ref int id)
        {
            if ( id < 0 )
            {
                id += 4;
            }

            if ( t > 1.0f )
            {
                t -= 1.0f;
                id = (id+1)%4;
            }
		
            int id2 = (id+1)%4;
            Anchor cornerAnchor1 = this.cornerAnchor[id];
            Anchor cornerAnchor2 = this.cornerAnchor[id2];

            int idx1 = (int)cornerAnchor1;
            int idx2 = (int)cornerAnchor2;

            Vector3 p1 = AnchorTransforms [idx1].position;
            Vector3 p2 = AnchorTransforms [idx2].position;

            p1 = this.AddOffset (cornerAnchor1, p1, 100.0f);
            p2 = this.AddOffset (cornerAnchor2, p2, 100.0f);

            return Vector3.Lerp(p1, p2, t);
	    }

        /// <summary>
        /// Pulls a point inward from its anchor: left anchors gain x, right anchors lose x, bottom
        /// anchors gain y and top anchors lose y. Centre and middle anchors are left unchanged on
        /// that axis.
        /// </summary>
        Vector3 AddOffset(Anchor anchor, Vector3 pos, float offset)
        {
            switch (anchor)
            {
                case Anchor.TopLeft:
                case Anchor.MidLeft:
                case Anchor.BotLeft:
                    pos.x += offset;
                    break;
                case Anchor.TopRight:
                case Anchor.MidRight:
                case Anchor.BotRight:
                    pos.x -= offset;
                    break;
            }

            switch (anchor)
            {
                case Anchor.BotLeft:
                case Anchor.BotCenter:
                case Anchor.BotRight:
                    pos.y += offset;
                    break;
                case Anchor.TopLeft:
                case Anchor.TopCenter:
                case Anchor.TopRight:
                    pos.y -= offset;
                    break;
            }

            return pos;
        }
    }
}
