/*
 * Replays the last manual match as an extra attack. Event handlers subscribed in the constructor
 * and removed in Shutdown record the block ids of the latest jetted groups. They also record every
 * monster hit by those groups or by an all-clear, with its damage. When activated, a face sprite
 * flies across the screen once per recorded block id, swings to the first target and circles it
 * twice. Then one fresh hero per recorded target hits that target with the recorded damage. Rounds
 * repeat as many times as rank parameter 0 gives, then a half-second exit follows.
 */
using System.Collections.Generic;

using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class Skill_SPP_REPEAT_ATTACK : Skill
    {
        /// <summary>
        /// Delay before the first round of a new instance; between rounds ResetIntroSetting uses an
        /// eighth of it, 0.5 seconds.
        /// </summary>
        const float DelayBetweenBlocks = 4.0f;
		
        int count;
        /// <summary>
        /// Rounds finished in this activation; reaching count ends the skill.
        /// </summary>
        int completeCount;
        float delayTimer = DelayBetweenBlocks;
        float delayToExit;
        /// <summary>
        /// Hash of the first group of the last manual jet, used to match damaging heroes to that
        /// jet; it stays -1 until a jet happens.
        /// </summary>
        int manualJetId = -1;
        /// <summary>
        /// targetList[i] was hit for damageList[i]; blockIdList holds the id of each jetted group,
        /// and entry 0 chooses the replay hero.
        /// </summary>
        List<StageCharacter> targetList = new List<StageCharacter>();
        List<BlockId> blockIdList = new List<BlockId>();
        List<float> damageList = new List<float>();
		
        /// <summary>
        /// Number of block ids the intro flyer has shown this round.
        /// </summary>
        int introCount;
        float circulateDuration = 2.0f;
		Vector3 introTargetPos;
		
        float circulateTime;
		
        SpriteRenderer face;
        Transform faceTr;
        State state;
        /// <summary>
        /// Instance id of the last replay hero spawned; Tick stalls while it is set, and
        /// OnMonsterDamaged clears it when that hero deals damage.
        /// </summary>
        int heroHitId = -1;

        enum State
        {
            Intro,
            IntroToCirculate,
            Circulating,
            Attack,
        }

        public Skill_SPP_REPEAT_ATTACK(SkillProperties props, int level)
            :base(props, level)
        {
            Stage.Current.Logic.MonsterDamagedEvent += OnMonsterDamaged;
            Stage.Current.Board.MatchGroupsJetEvent += OnMatchGroupsJet;
            Stage.Current.Logic.BoardClearedEvent += OnBoardCleared;

            // The face is a clone of the base hero template, switched on only for the renderer
            // lookup and then hidden until Activate; it is scaled 2 by 3.
            faceTr = ((GameObject)MonoBehaviour.Instantiate(CharacterPool.Instance.baseHeroTemplate.gameObject, Vector3.zero, Quaternion.identity)).transform;
            faceTr.gameObject.SetActive(true);
            face = faceTr.GetComponentInChildrenFast<SpriteRenderer>();
            faceTr.gameObject.SetActive(false);
            faceTr.localScale = new Vector3(2.0f, 3.0f, 1.0f);
        }

        public override void Shutdown()
        {
            base.Shutdown();
            Stage.Current.Logic.MonsterDamagedEvent -= OnMonsterDamaged;
            Stage.Current.Board.MatchGroupsJetEvent -= OnMatchGroupsJet;
            Stage.Current.Logic.BoardClearedEvent -= OnBoardCleared;
        }
		
        void OnMatchGroupsJet(List<Group> groups)
        {
            // Each new manual jet discards the previous recording.
            manualJetId = groups[0].GetHashCode();
			
            targetList.Clear();
            blockIdList.Clear();
            damageList.Clear();
			
            for (int i = 0; i < groups.Count; i++)
            {
                blockIdList.Add(groups[i].id);
            }
        }
		
        void OnMonsterDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
        {
            if ( attacker == null ) {
                return;
            }
            StageHero hero = attacker as StageHero;
            if ( hero == null ) {
                return;
            }
            // All-clear damage from any hero is recorded whatever its group.
            if ( meta.Source == DamageSource.ALLCLEAR ) {
                targetList.Add(monster);
                damageList.Add(damage);
                return ;
            }
            // Damage from the replay hero releases Tick's wait.
            if ( hero.GetInstanceID() == heroHitId ) {
                heroHitId = -1;
            }

            // Only damage from heroes whose active group has the recorded jet hash is kept.
            if ( hero.GetActiveGroup() == null || hero.GetActiveGroup().GetHashCode() != manualJetId ) {
                return ;
            }
            targetList.Add(monster);
            damageList.Add(damage);
        }
		
        /// <summary>
        /// After a board clear, the replay uses the skill owner's block id, and targets are
        /// refilled by later damage such as all-clear hits.
        /// </summary>
        void OnBoardCleared()
        {
            targetList.Clear();
            blockIdList.Clear();
            damageList.Clear();
            blockIdList.Add(SkillOwnerBlockId);
        }
		
        /// <summary>
        /// Per frame, in order: exit countdown, wait for the replay hero's hit, round delay, exit
        /// if no targets outside the intro, then the current state's step.
        /// </summary>
        public override void Tick(float dt)
        {
            base.Tick(dt);
			
            if (delayToExit > 0)
            {
                delayToExit -= dt;
				
                if (delayToExit <= 0.0f)
                {
                    Deactivate();
                }
			
                return;
            }

            if ( heroHitId != -1 ) {
                return ;
            }

            if (delayTimer > 0)
            {
                delayTimer -= dt;
                return;
            }

            if ( state != State.Intro && targetList.Count <= 0 ) {
                delayToExit = 0.5f;
                return ;
            }

            if ( state == State.Intro ) {
                if ( TickIntro(dt) ) {
                    circulateTime = 0.0f;
                    // When the intro ends, the flyer shows the first block id's face for the rest
                    // of the round.
                    face.sprite = CharacterPool.Instance.GetHeroTemplate(blockIdList[0], CharacterRole.Main).face.sprite;
                }
            }
            else if ( state == State.IntroToCirculate ) {
                TickIntroToCirculate(dt);
            }
            else if ( state == State.Circulating ) {
                TickCirculating(dt);
            }
            else {
                delayTimer = DelayBetweenBlocks;
                Hud.Instance.darkField.gameObject.SetActive(false);

                // One hero of blockIdList[0] is spawned per recorded target at the flyer's final
                // position; it attacks that target alone with AttackPower set to the recorded
                // damage. heroHitId ends up holding only the last hero spawned.
                for ( int i = 0; i < targetList.Count; i++ ) {
                    StageHero hero = Stage.Current.AddHero(blockIdList[0], CharacterRole.Main);
                    heroHitId = hero.GetInstanceID();
                    hero.transform.position = introTargetPos;
					
                    List<StageCharacter> targets = new List<StageCharacter>();
                    targets.Add(targetList[i]);
					
                    Group group = CreateGroup(hero, targets);
					
                    hero.Initialize(null);
                    hero.SetAttackParameters(0.1f, 1f, 0, 0, null);
                    hero.Attack(targets, group, false);
				
                    hero.AttackPower = damageList[i];
					
                    // hero 를 그대로 쓰면 사이즈 변동이 생기여
                    Transform tr = new GameObject().transform;
                    tr.parent = hero.transform;
                    tr.localPosition = Vector3.zero;
                    tr.localScale = Vector3.one;
                    hero.face.transform.parent = tr;
                    tr.localScale = new Vector3(3.0f, 3.0f, 1f);
                }
			
                // With rank parameter 3, the third attack starts the half-second exit; earlier
                // rounds restart the intro.
                completeCount++;
                if ( completeCount >= count) {
                    delayToExit = 0.5f;
                }
                else {
                    ResetIntroSetting();
                }
            }
        }
		
        /// <summary>
        /// Moves the flyer toward introTargetPos at 5000 units per second; MoveTowards returns the
        /// target exactly once it is within reach, so the equality test marks arrival. Returns true
        /// once every block id has flown.
        /// </summary>
        bool TickIntro(float dt)
        {
            Hud.Instance.darkField.gameObject.SetActive(true);
            faceTr.position = Vector3.MoveTowards(faceTr.position, introTargetPos, 5000f * dt);
            if ( faceTr.position.Equals(introTargetPos) ) {
                ++this.introCount;
			
                if ( this.introCount >= this.blockIdList.Count ) {
                    this.state = State.IntroToCirculate;
                    return true;
                }
                this.SetNewFlyer();
            }
            return false;
        }
		
        /// <summary>
        /// Flies toward the point 500 units right of the first target, facing along its travel, and
        /// switches to Circulating within about 3.16 units (squared distance 10).
        /// </summary>
        bool TickIntroToCirculate(float dt)
        {
            Vector3 srcPos = targetList[0].transform.position + Vector3.right * 500.0f;
            faceTr.position = Vector3.MoveTowards(faceTr.position, srcPos, 5000f * dt);
            faceTr.rotation = Quaternion.LookRotation(Vector3.forward, srcPos - faceTr.position);
            if ( (faceTr.position-srcPos).sqrMagnitude <= 10.0f ) {
                this.state = State.Circulating;
                return true;
            }
            return false;
        }
		
        /// <summary>
        /// theta = 4π·time/duration, so over 2 seconds the flyer circles the first target twice at
        /// radius 500, starting at angle 0 where the previous phase left it; the last position
        /// becomes the replay heroes' spawn point.
        /// </summary>
        bool TickCirculating(float dt)
        {
            float time = (circulateTime / circulateDuration);
            float theta = 4 * Mathf.PI * time;
			
            float x = 500.0f * Mathf.Cos(theta) + targetList[0].transform.position.x;
            float y = 500.0f * Mathf.Sin(theta) + targetList[0].transform.position.y;
			
            Vector3 srcPos = new Vector3(x,y, UIDepthDefinition.SkillScreenVfx);
            faceTr.rotation = Quaternion.LookRotation(Vector3.forward, srcPos - faceTr.position);
            faceTr.position = new Vector3(x, y, UIDepthDefinition.SkillScreenVfx);
			
            circulateTime += dt;
            if ( circulateTime >= circulateDuration ) {
			
                this.state = State.Attack;
                introTargetPos = faceTr.position;
                return true;
            }
            return false;
        }
		
        void ResetIntroSetting()
        {
            // Rounds after the first wait only 0.5 seconds before their intro.
            delayTimer = DelayBetweenBlocks / 8.0f;
			
            state = State.Intro;
            introCount = 0;
            SetNewFlyer();
        }
		
        /// <summary>
        /// Picks the face for blockIdList[introCount] and starts it 200 units above a random point
        /// on the top screen edge. It aims the face at the point mirrored through the world origin,
        /// with x and y negated, so the face crosses the screen.
        /// </summary>
        void SetNewFlyer()
        {
            face.sprite = CharacterPool.Instance.GetHeroTemplate(blockIdList[introCount], CharacterRole.Main).face.sprite;
            introTargetPos = Hud.Instance.camera2d.ScreenToWorldPoint(
                new Vector3(UnityEngine.Random.Range(0, Screen.width), Screen.height)
            );
            introTargetPos.y += 200.0f;
            introTargetPos.z = UIDepthDefinition.SkillScreenVfx;
			
            faceTr.position = introTargetPos;
            introTargetPos.x = -introTargetPos.x;
            introTargetPos.y = -introTargetPos.y;
			
            faceTr.rotation = Quaternion.LookRotation(Vector3.forward, introTargetPos - faceTr.position);
        }
        
        /// <summary>
        /// Builds a one-hero group for a replay attack, with the group id derived from the hero's
        /// character id.
        /// </summary>
        Group CreateGroup(StageHero main, List<StageCharacter> target)
        {
            Group resultGroup = new Group();
            resultGroup.id = StageUtils.GetBlockIdFromCharacterId(main.characterId);
            resultGroup.SquadLeader = main;
            resultGroup.Targets = target;
            resultGroup.SubSpawnLocation = HexCoord.Zero;
            return resultGroup;
        }
		
        /// <summary>
        /// Refuses to start with no recorded block ids, since the intro and the attack read
        /// blockIdList[0].
        /// </summary>
        public override void Activate(int rank, HexCoord lastBlockHc)
        {
            if (IsActive || blockIdList.Count <= 0)
                return;
			
            base.Activate(rank, lastBlockHc);
			
            count = GetParam(rank, 0).GetInt();
            completeCount = 0;
            delayToExit = 0.0f;
            heroHitId = -1;
			
            ResetIntroSetting();
            faceTr.gameObject.SetActive(true);
        }
		
        protected override void Deactivate()
        {
            faceTr.gameObject.SetActive(false);
            base.Deactivate();
        }
    }
}
