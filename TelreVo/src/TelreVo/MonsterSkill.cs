/*
 * Implements monster skills as Unity components. The static Create looks up a skill's properties
 * by id, clones a prefab named after its part id (or a do-nothing fallback) and calls OnCreate;
 * Initialize is a separate call in which subclasses read their per-level parameters. Activate
 * starts a run and Tick(dt) advances it, and subclasses end a run by clearing IsActive.
 * OnMonsterKilled and Shutdown handle teardown. Subclasses share the base helpers that gather
 * hero-block slots on hex rings around the monster and destroy a block while charging the player
 * time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;
using Random = System.Random;

namespace TelreVo
{
    public abstract class MonsterSkill : MonoBehaviour
    {
        /// <summary>
        /// Shared by every skill instance as the output buffer of UpdateAuxSlotsWithinRadius. Its
        /// contents hold only until the next call by any skill, and Shutdown empties it.
        /// </summary>
        protected static List<Slot> tmpSlots = new List<Slot>(32);

        public StageMonster Monster { get; private set; }
        public bool IsDisabled { get; set; }
        public bool IsActive { get; set; }
        public SkillProperties Props { get; private set; }
        public SkillLevelProperties LevelProps { get; private set; }
        public int Level { get; private set; }
        /// <summary>
        /// Reads the rank gauge requirement at the level passed to Create, whereas LevelProps is
        /// chosen by the monster's skillLevel, so the two can differ.
        /// </summary>
        public float MaxRankChargeTime { get { return Props.LevelProps[Level].ReqRankGaugeValue; } }

        /// <summary>
        /// Scratch group handed to the removal callbacks in DestroyBlock and reused across calls.
        /// </summary>
        protected Group tmpGroup = new Group();
        protected int[] tmpIndices = new int[HexUtils.MaxSlots];

        public virtual void OnCreate(StageMonster monster, SkillProperties props, int level)
        {
            Monster = monster;
            Props = props;
            Level = level;
            // Guards against a skill level beyond the table; in that case LevelProps stays null on
            // a fresh instance.
            if (monster.skillLevel < Props.LevelProps.Count)
            {
                LevelProps = Props.LevelProps[monster.skillLevel];
            }
            // A new skill stays idle until Activate; MonsterSkill_NULL overrides this.
            IsActive = false;
        }

        public virtual void Initialize(StageMonster monster)
        {

        }

        /// <summary>
        /// Returns null when the id has no properties. Only OnCreate is called here, so subclasses
        /// that read parameters in Initialize need that call before Activate.
        /// </summary>
        public static MonsterSkill Create(StageMonster monster, eSkillId id, int level)
        {
            SkillProperties props = GameData.Instance.SkillData.GetProperties(id);
            if (null == props)
            {
                return null;
            }
            MonsterSkill skill = null;
            MonsterSkill asset = Resources.Load<MonsterSkill>("Skills/MonsterSkill_" + props.PartId);
            // When no prefab exists for the part id, falls back to the properties for id 0 and the
            // MonsterSkill_NULL prefab, so the monster still gets a skill object.
            if (null == asset)
            {
                props = GameData.Instance.SkillData.GetProperties(0);
                asset = Resources.Load<MonsterSkill>("Skills/MonsterSkill_NULL");
            }
            skill = (MonsterSkill)Instantiate(asset);
            skill.OnCreate(monster, props, level);
            return skill;
        }

        public virtual void Shutdown()
        {
            // Destroys this component's object and empties the shared slot buffer, which also
            // discards results any other skill left in it.
            Destroy(gameObject);
            tmpSlots.Clear();
        }

        public virtual bool IsTakeDamageAllowed()
        {
            return true;
        }

        public virtual float GetDamageModifier(StageCharacter attacker)
        {
            return 1f;
        }

        public virtual void OnMonsterKilled(DamageMetadata meta = null)
        {

        }

        public virtual void Activate()
        {
            IsActive = true;
        }

        public virtual void Tick(float dt)
        {

        }

        public virtual void OnBitchSlap() 
        {
        
        }

        public virtual void Reset()
        {

        }

        public virtual void OnBossTapBlockAllocated(BossTapBlock block)
        {

        }

        public virtual void OnSuccess()
        {

        }

        public virtual void OnFail()
        {

        }

        /// <summary>
        /// Collects into tmpSlots the slots on each hex ring from startRadius to endRadius around
        /// the monster's hex. Ring i starts at the cell i steps away in direction 4 and is walked
        /// by taking i steps in each of the six directions, so it visits 6*i coordinates; radii 2
        /// to 3 visit 12 + 18 = 30. A radius of 0 adds nothing because the inner loop runs zero
        /// times.
        /// </summary>
        protected void UpdateAuxSlotsWithinRadius(int startRadius, int endRadius, bool allSlots = false)
        {
            HexCoord monsterHc = HexUtils.WorldToHex(Monster.Position);
            Board board = Stage.Current.Board;
            tmpSlots.Clear();
            for (int i = startRadius; i <= endRadius; i++)
            {
                HexCoord hc = HexUtils.GetNeighbourRadius(monsterHc, 4, i);
                for (int j = 0; j < 6; j++)
                {
                    for (int k = 0; k < i; k++)
                    {
                        // Coordinates off the board give no slot and are skipped, but the walk
                        // still advances so the ring stays aligned.
                        Slot slot = board.GetSlot(hc);
                        if (null != slot)
                        {
                            // With allSlots set, every existing slot is taken. Otherwise only an
                            // unlocked slot holding an unlocked, in-place, detonatable hero block
                            // qualifies, since && binds tighter than ||.
                            if (allSlots || !slot.isLocked && null != slot.block && !slot.block.IsLocked && slot.block.Type == BlockType.BTY_HERO && slot.block.IsInPlace && slot.block.CanDetonate)
                            {
                                tmpSlots.Add(slot);
                            }
                        }
                        hc = HexUtils.GetNeighbour(hc, j);
                    }
                }
            }
        }

        /// <summary>
        /// Skips empty or locked slots and locked blocks, then hands off to the block overload for
        /// the remaining checks.
        /// </summary>
        protected void DestroyBlock(Slot slot, float timeReduction)
        {
            if (null == slot || slot.isLocked || null == slot.block || slot.block.IsLocked)
            {
                return;
            }
            DestroyBlock(slot.block, timeReduction);
        }

        /// <summary>
        /// Removes a detonatable element block as if it had been matched, then frees it and
        /// optionally charges time. Blocks with non-element ids are ignored.
        /// </summary>
        protected void DestroyBlock(Block block, float timeReduction)
        {
            if (null == block || !block.CanDetonate)
            {
                return;
            }
            if (!StageLogic.IsElementBlockId(block.Id))
            {
                return;
            }
            // EnableAttack is cleared on hero blocks before the removal callbacks run.
            if (block.Type == BlockType.BTY_HERO)
            {
                ((HeroBlock)block).EnableAttack = false;
            }
            block.OnRemoved(tmpGroup, 1, 0);
            // Replays one streak callback per bonus; a MatchStreakBonus of 3 calls
            // OnRemovedMatchStreak with indices 0, 1 and 2.
            for (int i = 0; i < block.MatchStreakBonus; i++)
            {
                block.OnRemovedMatchStreak(tmpGroup, 1, i);
            }
            Stage stage = Stage.Current;
            stage.Board.FreeBlock(block);
            // The reduction is applied as a negative AddTime, so 2.5 removes 2.5 units. A value of
            // 0 skips the call.
            if (0f != timeReduction)
            {
                stage.Logic.AddTime(-timeReduction);
            }
        }
    }

    public class MonsterSkill_NULL : MonsterSkill
    {
        public override void OnCreate(StageMonster monster, SkillProperties props, int level)
        {
            base.OnCreate(monster, props, level);
            // The fallback skill marks itself active at once, unlike the base, which waits for
            // Activate.
            IsActive = true;
        }
    }

    //
    // SPP_ALT_HORIZONTAL_LINE_RANDOM_TOP_DOWN
    //
    public class MonsterSkill_SPP_ALT_HORIZONTAL_LINE_RANDOM_TOP_DOWN : MonsterSkill
    {
        /// <summary>
        /// Each entry packs a start row into q and a row step into r. The sweep either starts at
        /// row 0 stepping +2 or starts at the last row stepping -2.
        /// </summary>
        private static HexCoord[] StartParams = new HexCoord[]
        {
            new HexCoord(0, 2), new HexCoord(HexUtils.MaxRows - 1, -2),
        };

        /// <summary>
        /// Seconds between consecutive row clears.
        /// </summary>
        private static float DelayPerLine = 0.3f;

        private int maxLines;
        private float timeReduction;
        private int currLine;
        private int lineDelta;
        private int linesLeft;
        private float lineTimer;

        /// <summary>
        /// Params[0] is the number of rows to clear and Params[1] the time charged for each
        /// destroyed block.
        /// </summary>
        public override void Initialize(StageMonster monster)
        {
            base.Initialize(monster);
            SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];
            maxLines = levelProps.Params[0].GetInt();
            timeReduction = levelProps.Params[1].GetFloat();
        }

        /// <summary>
        /// Killing the monster stops any sweep in progress.
        /// </summary>
        public override void OnMonsterKilled(DamageMetadata meta)
        {
            base.OnMonsterKilled(meta);
            IsActive = false;
        }

        public override void Activate()
        {
            base.Activate();
            // Picks a random start entry for this run and resets the row counter and timer.
            HexCoord startParam = StartParams[Stage.Current.Rand.RangeInt(0, StartParams.Length)];
            currLine = startParam.q;
            lineDelta = startParam.r;
            linesLeft = maxLines;
            lineTimer = 0f;
        }

        /// <summary>
        /// Clears one row per DelayPerLine seconds. Because lineTimer starts at 0, the first row
        /// clears on the first tick, and adding the delay instead of assigning it carries overshoot
        /// forward. Example: maxLines 3 from row 0 clears rows 0, 2 and 4 at about 0, 0.3 and 0.6
        /// seconds, unless the next row index leaves 0..MaxRows-1 first.
        /// </summary>
        public override void Tick(float dt)
        {
            base.Tick(dt);
            if (!IsActive)
            {
                return;
            }
            lineTimer -= dt;
            if (lineTimer > 0f)
            {
                return;
            }
            lineTimer += DelayPerLine;
            ClearLine(currLine);
            linesLeft--;
            if (linesLeft <= 0)
            {
                IsActive = false;
                return;
            }
            currLine += lineDelta;
            if (currLine < 0 || currLine > HexUtils.MaxRows - 1)
            {
                IsActive = false;
                return;
            }
        }

        /// <summary>
        /// Destroys the block in every column of the row and spawns an explosion at each existing
        /// slot, whether or not a block was removed. The camera then shakes once for the whole row.
        /// </summary>
        private void ClearLine(int line)
        {
            Board board = Stage.Current.Board;
            for (int i = 0; i < HexUtils.Columns; i++)
            {
                Slot slot = board.GetSlot(i, line);
                if (null == slot)
                {
                    continue;
                }
                DestroyBlock(slot, timeReduction);
                Vector3 pos = slot.Position;
                pos.z = UIDepthDefinition.BlockGlow;
                Transform vfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, pos).transform;
                vfx.localScale = Vector3.one * 1f;
            }
            BoardVfx.Instance.cameraShake.Shake(20f, 0.5f);
        }
    }

    //
    // SPP_BLOCK_BELOW_DESTROY_ELIXIR_ATT
    //
    public class MonsterSkill_SPP_BLOCK_BELOW_DESTROY_ELIXIR_ATT : MonsterSkill
    {
        private float timeReduction;
        private Vector3 blockPos;
        private float t;
        /// <summary>
        /// t grows by MaxSpeed per second, so a jump lasts 0.5 seconds. MaxHeight is the peak
        /// upward offset.
        /// </summary>
        private const float MaxSpeed = 2f;
        private const float MaxHeight = 200f;

        public override void Initialize(StageMonster monster)
        {
            base.Initialize(monster);
            SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];
            // Params[0] is the time charged for the block landed on.
            timeReduction = levelProps.Params[0].GetFloat();
        }

        public override void OnMonsterKilled(DamageMetadata meta)
        {
            base.OnMonsterKilled(meta);
            IsActive = false;
        }

        public override void Activate()
        {
            base.Activate();
            // The jump takes off from the monster's current position.
            InitializeJump();
        }

        public override void Tick(float dt)
        {
            if (!IsActive)
            {
                return;
            }
            base.Tick(dt);
            t += MaxSpeed * dt;
            if (t >= 1f)
            {
                IsActive = false;
                Monster.Position = blockPos;
                Monster.SetMovementActive(true);
                Monster.faceAnimator.enabled = !Monster.isBoss;
                Monster.ParentBlock = null;
                Monster.TakeDamageEnabled = true;
                DestroyBlock();
                return;
            }
            // The parabola 4*H*(t - t^2) is 0 at t = 0 and t = 1 and peaks at H when t = 0.5; at t
            // = 0.25 the offset is 4*200*0.1875 = 150.
            float deltaY = 4f * MaxHeight * (-t * t + t);
            Vector3 pos = blockPos;
            pos.y += deltaY;
            Monster.Position = pos;
        }

        /// <summary>
        /// Freezes movement and the face animator, detaches the monster from its ParentBlock and
        /// makes it immune to damage for the whole jump.
        /// </summary>
        private void InitializeJump()
        {
            blockPos = Monster.Position;
            t = 0f;
            Monster.SetMovementActive(false);
            Monster.faceAnimator.enabled = false;
            Monster.ParentBlock = null;
            Monster.TakeDamageEnabled = false;
        }

        /// <summary>
        /// Destroys the block under the landing hex, charging time, then plays an explosion and a
        /// shake half as strong as the row sweep's.
        /// </summary>
        private void DestroyBlock()
        {
            Slot slot = Stage.Current.Board.GetSlot(HexUtils.WorldToHex(Monster.Position));
            DestroyBlock(slot, timeReduction);
            Vector3 pos = slot.Position;
            pos.z = UIDepthDefinition.BlockGlow;
            Transform vfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, pos).transform;
            vfx.localScale = Vector3.one;
            BoardVfx.Instance.cameraShake.Shake(10f, 0.5f);
        }
    }

    //
    // SPP_BLOCK_CLEAR_APPEAR
    //
    public class MonsterSkill_SPP_BLOCK_CLEAR_APPEAR : MonsterSkill
    {
        /// <summary>
        /// Slot emptied under the monster's parent block. OnGroupRemoved records it and the next
        /// Tick consumes it.
        /// </summary>
        private Slot MonsterSlot { get; set; }

        public override void OnCreate(StageMonster monster, SkillProperties props, int level)
        {
            base.OnCreate(monster, props, level);
            // Starts hidden. Tick keeps the game object inactive while IsHidden is true and no
            // slot is pending.
            monster.IsHidden = true;
        }

        public override void Initialize(StageMonster monster)
        {
            base.Initialize(monster);
            // Listens for removed match groups. The handler unsubscribes itself once it finds the
            // monster's slot emptied, and Shutdown unsubscribes as well.
            Stage.Current.Logic.GroupRemovedEvent += OnGroupRemoved;
        }

        public override void Shutdown()
        {
            base.Shutdown();
            Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
        }

        public override void Tick(float dt)
        {
            if (IsDisabled)
            {
                return;
            }
            base.Tick(dt);
            if (null == MonsterSlot)
            {
                Monster.gameObject.SetActive(!Monster.IsHidden);
                return;
            }
            // Any block that refilled the recorded slot is returned to the pool. The monster's
            // parent block then takes the slot, the slot is unlocked and the monster is activated
            // on the board; clearing MonsterSlot makes this run once.
            BlockPool.Instance.Free(MonsterSlot.block);
            MonsterSlot.block = Monster.ParentBlock;
            MonsterSlot.isLocked = false;
            Monster.ActivateInBoard(true);
            MonsterSlot = null;
        }

        /// <summary>
        /// Searches the removed group for the hex of the monster's parent block. It records the
        /// slot only if the slot is now empty, and keeps listening if a block is already there.
        /// Every path returns true.
        /// </summary>
        private bool OnGroupRemoved(Group group)
        {
            // Ignored while disabled, without a parent block, or when a slot is already pending.
            if (IsDisabled || null == Monster.ParentBlock || null != MonsterSlot)
            {
                return true;
            }
            HexCoord monsterHex = HexUtils.WorldToHex(Monster.ParentBlock.Position);
            for (int i = 0, n = group.blocks.Count; i < n; i++)
            {
                BlockInfo info = group.blocks[i];
                if (info.slot.hc != monsterHex)
                {
                    continue;
                }
                Slot slot = info.slot;
                if (null != slot.block)
                {
                    return true;
                }
                MonsterSlot = slot;
                Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
                return true;
            }
            return true;
        }
    }

    //
    // SPP_BLOCK_DEBUFF_DESTROY_ELIXIR_ATT
    //
    public class MonsterSkill_SPP_BLOCK_DEBUFF_DESTROY_ELIXIR_ATT : MonsterSkill
    {
        /// <summary>
        /// SpitFire ignites blocks at intervals; BurnBlocks counts down and then destroys the
        /// ignited blocks.
        /// </summary>
        private enum State
        {
            SpitFire,
            BurnBlocks,
        }

        private static float TimeBetweenBlocks = 0.3f;

        /// <summary>
        /// Full-screen fire effect shown only during SpitFire.
        /// </summary>
        public GameObject screenFirePrefab;

        private State state;
        private float duration;
        private int maxBlocks;
        private List<Block> blocks;
        private float elixirDragReducePercent;
        private float elixirDestroyReducePercent;
        private float timer;
        private GameObject screenFire;

        public override void Initialize(StageMonster monster)
        {
            base.Initialize(monster);
            SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];
            // Params: 0 is the burn duration in seconds, 1 the number of blocks to ignite, 2 the
            // time drained per second of dragging a burning block, and 3 the time charged per
            // burned block. The last two are percents turned into fractions, so 25 becomes 0.25.
            duration = levelProps.Params[0].GetFloat();
            maxBlocks = levelProps.Params[1].GetInt();
            elixirDragReducePercent = levelProps.Params[2].GetFloat() / 100f;
            elixirDestroyReducePercent = levelProps.Params[3].GetFloat() / 100f;
            blocks = new List<Block>(maxBlocks);
            state = State.SpitFire;
        }

        /// <summary>
        /// Stops the skill, forgets the ignited blocks and returns the screen fire to the pool.
        /// </summary>
        public override void OnMonsterKilled(DamageMetadata meta)
        {
            base.OnMonsterKilled(meta);
            IsActive = false;
            blocks.Clear();
            ReleaseScreenFire();
        }

        public override void Activate()
        {
            base.Activate();
            state = State.SpitFire;
            PlayScreenFire();
            // A timer of 0 lets the first ignition happen on the next tick.
            timer = 0f;
        }

        public override void Tick(float dt)
        {
            base.Tick(dt);
            if (!IsActive)
            {
                return;
            }
            switch (state)
            {
                case State.SpitFire:
                    TickSpitFire(dt);
                    break;
                case State.BurnBlocks:
                    TickBurnBlocks(dt);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Every TimeBetweenBlocks seconds, random blocks are offered to the callback. It accepts
        /// only hero blocks that are not already burning, attaches a fire effect parented to the
        /// block and records the block.
        /// </summary>
        private void TickSpitFire(float dt)
        {
            timer -= dt;
            if (timer > 0f)
            {
                return;
            }
            StageUtils.ProcessRandomBlocks(delegate(Block block) 
            {
                if (block.Type != BlockType.BTY_HERO || null != block.FireFx)
                {
                    return false;
                }
                Vector3 pos = block.Position;
                pos.z = UIDepthDefinition.StageElements + 0.1f;
                block.FireFx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.blockFire, pos, block.cachedTransform);
                BoardVfx.Instance.cameraShake.Shake(5f, TimeBetweenBlocks);
                blocks.Add(block);
                return true;
            });
            // Uses < so that a batch that pushes the count past maxBlocks still ends the phase.
            // The phase then switches to BurnBlocks, removes the screen fire and starts the
            // duration countdown.
            if (blocks.Count < maxBlocks)
            {
                timer = TimeBetweenBlocks;
                return;
            }
            state = State.BurnBlocks;
            ReleaseScreenFire();
            timer = duration;
        }

        /// <summary>
        /// Each tick in which the player drags a burning block drains dt times the drag fraction;
        /// with a fraction of 0.5, two seconds of dragging remove one unit of time. When the timer
        /// runs out, the burning blocks are destroyed and the skill ends, and the drag check is
        /// still evaluated in that final tick.
        /// </summary>
        private void TickBurnBlocks(float dt)
        {
            timer -= dt;
            if (timer <= 0f)
            {
                ClearBlockFireFx();
                IsActive = false;
            }
            if (IsDraggingFireBlock())
            {
                Stage stage = Stage.Current;
                stage.Logic.AddTime(-dt * elixirDragReducePercent);
            }
        }

        /// <summary>
        /// Handles only blocks that still carry a fire effect. Each one is sent through
        /// DestroyBlock with the destroy fraction as its time charge, and an explosion spawns at
        /// its slot even if DestroyBlock declines to remove it.
        /// </summary>
        private void ClearBlockFireFx()
        {
            for (int i = 0; i < blocks.Count; i++)
            {
                Block block = blocks[i];
                if (null == block.FireFx)
                {
                    continue;
                }
                DestroyBlock(block.Slot, elixirDestroyReducePercent);
                Vector3 pos = block.Slot.Position;
                pos.z = UIDepthDefinition.BlockGlow;
                Transform vfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, pos).transform;
                vfx.localScale = Vector3.one * 1f;                
            }
            blocks.Clear();
            BoardVfx.Instance.cameraShake.Shake(20f, 0.5f);
        }

        /// <summary>
        /// True when a drag is in progress and any dragged block carries a fire effect.
        /// </summary>
        private bool IsDraggingFireBlock()
        {
            Stage stage = Stage.Current;
            DragGroup dg = stage.Board.dragGroup;
            if (!dg.IsActive)
            {
                return false;
            }
            List<DragInfo> dragInfos = dg.dragInfos;
            for (int i = 0; i < dragInfos.Count; i++)
            {
                Block block = dragInfos[i].block;
                if (null != block && null != block.FireFx)
                {
                    return true;
                }
            }            
            return false;
        }

        /// <summary>
        /// Spawns the effect at the origin at 2.5x scale. ReleaseScreenFire sets the scale back to
        /// one before returning it, so the pooled object is reused at default scale.
        /// </summary>
        private void PlayScreenFire()
        {
            Vector3 pos = Vector3.zero;
            pos.z = UIDepthDefinition.StageElements;
            screenFire = ObjectPool.Instance.SpawnObject(screenFirePrefab, pos);
            screenFire.transform.localScale = new Vector3(2.5f, 2.5f, 1f);
        }

        /// <summary>
        /// Does nothing when no screen fire is held, so both the phase change and the kill handler
        /// can call it.
        /// </summary>
        private void ReleaseScreenFire()
        {
            if (null != screenFire)
            {
                screenFire.transform.localScale = Vector3.one;
                ObjectPool.Instance.ReleaseObject(screenFire);                
                screenFire = null;
            }
        }
    }

    //
    // SPP_BLOCK_DESTROY_RANDOM_LINE
    //
    public class MonsterSkill_SPP_BLOCK_DESTROY_RANDOM_LINE : MonsterSkill
    {
        /// <summary>
        /// Travel speed per second; the dash takes distance / Speed seconds.
        /// </summary>
        private const float Speed = 600f;

        /// <summary>
        /// WaitForStop waits for the monster to settle on a slot, Stop holds for stopDuration, and
        /// DestroyBlocks dashes to a target while hitting blocks under the path.
        /// </summary>
        enum State
        {
            WaitForStop,
            Stop,
            DestroyBlocks,
        }
        private State state;
        private int maxBlocks;
        private float stopDuration;
        private float timeReduction;
        private Vector3 fromPos;
        private Vector3 toPos;
        private Timer timer;

        /// <summary>
        /// Blocks hidden and detached during a dash. They go through the base DestroyBlock when the
        /// dash ends.
        /// </summary>
        private List<Block> destroyedBlocks = new List<Block>();

        public override void Initialize(StageMonster monster)
        {
            base.Initialize(monster);
            SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];
            // Params[1] is the pause before the dash and Params[2] the time charged per block hit.
            // Params[3] is read in Activate.
            stopDuration = levelProps.Params[1].GetFloat();
            timeReduction = levelProps.Params[2].GetFloat();
            state = State.Stop;
        }

        public override void Activate()
        {
            base.Activate();
            // With an attack-end timer trigger whose value is 0, activation only resets the
            // trigger to the attack count from Params[3]. The dash is set up only in the else
            // branch.
            if (Monster.skillTrigger.GetType() == typeof(SkillTrigger_STT_TIMER_OR_ATTACK_END) && Monster.skillTrigger.TriggerValue == 0)
            {
                int attackCount = Props.LevelProps[Monster.skillLevel].Params[3].GetInt();
                (Monster.skillTrigger as SkillTrigger_STT_TIMER_OR_ATTACK_END).Reset(attackCount);
            }
            else
            {
                // Starts a fresh run: forgets earlier blocks, arms the pause and waits for the
                // monster to stop.
                destroyedBlocks.Clear();
                timer.Set(stopDuration);
                state = State.WaitForStop;
            }
        }

        public override void Tick(float dt)
        {
            if (!IsActive)
            {
                return;
            }
            switch (state)
            {
                case State.WaitForStop:
                    WaitForStopTick(dt);
                    break;
                case State.Stop:
                    StopTick(dt);
                    break;
                case State.DestroyBlocks:
                    DestroyBlocksTick(dt);
                    break;
                default:
                    break;
            }
        }

        private void WaitForStopTick(float dt)
        {
            // Waits until movement reports the monster on a slot, then freezes its movement and
            // animations before the pause.
            if (!Monster.movement.IsOnSlot())
            {
                return;
            }
            Monster.SetMovementActive(false);
            Monster.ClearAndStopAllAnimations();

            state = State.Stop;
        }

        /// <summary>
        /// After the pause a destination is picked; if there is none, the run ends and the monster
        /// is re-enabled. Otherwise the dash lasts distance / Speed, so 300 units take 0.5 seconds,
        /// and the monster is immune and hides its health bar meanwhile.
        /// </summary>
        private void StopTick(float dt)
        {
            timer.Update(dt);
            if (!timer.IsFinished)
            {
                return;
            }
            if (!GetToPos(ref toPos))
            {
                // no possible to slot, wait for next trigger condition
                state = State.WaitForStop;
                IsActive = false;
                EnableMonster(true);
                return;
            }
            fromPos = Monster.Position;
            float distance = Vector3.Distance(fromPos, toPos);
            timer.Set(distance / Speed);
            EnableMonster(false);
            state = State.DestroyBlocks;
        }
        
        /// <summary>
        /// Each tick hits the block under the current position, then moves along the line by the
        /// timer's normalized progress. On finish it hits the final position too, snaps to the
        /// target, re-enables the monster and removes every recorded block.
        /// </summary>
        private void DestroyBlocksTick(float dt)
        {
            timer.Update(dt);
            if (timer.IsFinished)
            {
                DestroyBlock();
                Monster.Position = toPos;
                EnableMonster(true);
                ClearBlocks();
                state = State.WaitForStop;
                IsActive = false;
                return;
            }
            DestroyBlock();
            Monster.Position = Vector3.Lerp(fromPos, toPos, timer.Normalized());
            Monster.shakeRange = 5f;
        }

        /// <summary>
        /// Toggles damage, slaps and the health bar together. Movement and the idle animation are
        /// restored only when enabling, because disabling happens after WaitForStopTick has already
        /// stopped the monster.
        /// </summary>
        private void EnableMonster(bool enable)
        {
            Monster.TakeDamageEnabled = enable;
            Monster.BitchSlapEnabled = enable;
            Monster.healthBar.Enable(enable);
            if (enable)
            {
                Monster.SetMovementActive(true);
                Monster.PlayIdleAnim(false);
            }
        }

        /// <summary>
        /// Hits only in-place, unlocked hero blocks on unlocked slots. The block is hidden,
        /// detached and recorded, and the slot is locked, so passing over the same hex again finds
        /// nothing. Each hit charges timeReduction at once and shows the loss as floating text at
        /// the stage timer.
        /// </summary>
        private void DestroyBlock()
        {
            Slot slot = Stage.Current.Board.GetSlot(HexUtils.WorldToHex(Monster.Position));
            if (null == slot || slot.isLocked || null == slot.block || !slot.block.IsInPlace || slot.block.Type != BlockType.BTY_HERO || slot.block.IsLocked)
            {
                return;
            }
            destroyedBlocks.Add(slot.block);
            slot.block.gameObject.SetActive(false);
            slot.block = null;
            slot.isLocked = true;

            Vector3 pos = slot.Position;
            pos.z = UIDepthDefinition.StageElements;
            Transform vfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, pos).transform;
            vfx.localScale = Vector3.one * 1f;

            BoardVfx.Instance.cameraShake.Shake(10f, 0.5f);

            Vector3 textPos = Hud.Instance.stageTimer.transform.position;

            Stage stage = Stage.Current;
            stage.Logic.AddTime(-timeReduction);

            Hud.Instance.SpawnFloatingText("-" + timeReduction, textPos, Color.red, 1f);
            vfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, textPos).transform;
            vfx.localScale = Vector3.one;
            Hud.Instance.ScreenFlash(new Color(1f, 0f, 0f, 0.6f), 0.5f);
            
            AudioUtils.FireCustomEvent("LockBlockSplode");
            AudioUtils.FireCustomEvent("SecretFloorClear01");
        }

        private bool GetToPos(ref Vector3 toSlotPos)
        {
            // Starts at a random direction and tries distances 3, 2 and then 1. Within each
            // distance it rotates through all six directions, so from start direction 4 the order
            // is 4, 5, 0, 1, 2, 3. Returns false if no direction yields a slot.
            int direction = Stage.Current.Rand.RangeInt(0, 6);
            for (int dist = 3; dist >= 1; dist--)
            {
                for (int dir = 0; dir < 6; dir++)
                {
                    if (FindValidToPos(ref toSlotPos, direction, dist))
                    {
                        return true;
                    }
                    direction = (direction + 1) % 6;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks up to 2*Columns cells outward in one direction, starting minDist cells away. It
        /// skips coordinates with no slot and stops at the first slot on the border ring. Each
        /// unlocked slot overwrites the result, so the farthest unlocked inner slot before the
        /// border wins.
        /// </summary>
        private bool FindValidToPos(ref Vector3 toSlotPos, int direction, int minDist)
        {
            bool found = false;
            HexCoord monsterHc = HexUtils.WorldToHex(Monster.Position);
            HexCoord hc = HexUtils.GetNeighbourRadius(monsterHc, direction, minDist);
            for (int i = 0; i < 2 * HexUtils.Columns; ++i, hc = HexUtils.GetNeighbour(hc, direction))
            {
                Slot slot = Stage.Current.Board.GetSlot(hc);
                if (null == slot)
                {
                    continue;
                }
                if (IsOutsideBoundary(slot.hc))
                {
                    break;
                }
                if (null != slot && !slot.isLocked)
                {
                    toSlotPos = slot.Position;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// A hex counts as outside when it lies in the first or last column, or in the first or
        /// last row of its column.
        /// </summary>
        public bool IsOutsideBoundary(HexCoord hc)
        {
            return hc.q < 1 || hc.q >= HexUtils.Columns - 1 || hc.r < 1 || hc.r >= (HexUtils.NumRows(hc.q) - 1);
        }

        /// <summary>
        /// Clamps the column to 1..Columns-2, then the row to 1..NumRows-2 of that clamped column.
        /// </summary>
        private HexCoord ClampToInnerEdge(HexCoord hc)
        {
            HexCoord innerHc = new HexCoord();
            innerHc.q = Mathf.Clamp(hc.q, 1, HexUtils.Columns - 2);
            innerHc.r = Mathf.Clamp(hc.r, 1, HexUtils.NumRows(innerHc.q) - 2);
            return innerHc;
        }

        /// <summary>
        /// Sends each recorded block through the base removal with no time charge, because time was
        /// already charged when the block was hit.
        /// </summary>
        private void ClearBlocks()
        {
            for (int i = 0; i < destroyedBlocks.Count; i++)
            {
                Block block = destroyedBlocks[i];
                DestroyBlock(block, 0f);
            }
            destroyedBlocks.Clear();
        }
    }

    //
    // SPP_BLOCK_DISTANCE_DESTROY
    //
    public class MonsterSkill_SPP_BLOCK_DISTANCE_DESTROY : MonsterSkill
    {
        public GameObject projectileEffectPrefab;

        private int radius;
        private int maxBlockCount;
        private int blockCount;
        private float timeReduction;
        /// <summary>
        /// Seconds between projectiles, fixed at 0.2 in Initialize.
        /// </summary>
        private float maxDelay;
        private float delayTimer;

        public override void Initialize(StageMonster monster)
        {
            base.Initialize(monster);
            SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];
            // Params: 0 is the exclusion radius, 1 the number of projectiles, and 2 the time
            // charged per destroyed block.
            radius = levelProps.Params[0].GetInt();
            maxBlockCount = levelProps.Params[1].GetInt();
            timeReduction = levelProps.Params[2].GetFloat();
            delayTimer = 0f;
            maxDelay = 0.2f;
        }

        public override void OnMonsterKilled(DamageMetadata meta)
        {
            base.OnMonsterKilled(meta);
            IsActive = false;
            blockCount = 0;
        }

        public override void Activate()
        {
            base.Activate();
            blockCount = maxBlockCount;
            delayTimer = 0f;
        }

        /// <summary>
        /// Fires one projectile every maxDelay seconds, the first on the first tick after Activate.
        /// If no slot qualifies, it retries after the delay without spending a shot. Example:
        /// maxBlockCount 3 fires at about 0, 0.2 and 0.4 seconds and clears IsActive with the
        /// third.
        /// </summary>
        public override void Tick(float dt)
        {
            if (!IsActive || maxBlockCount <= 0)
            {
                return;
            }
            delayTimer -= dt;
            if (delayTimer > 0f)
            {
                return;
            }
            delayTimer = maxDelay;            
            Slot toSlot = FindAvailableSlot();
            if (null == toSlot)
            {
                return;
            }
            blockCount--;
            IsActive = blockCount > 0;
            FireProjectile(toSlot);
        }

        private Slot FindAvailableSlot()
        {
            // Candidates are hero-block slots on rings from radius + 1 out to Columns, so nothing
            // within radius of the monster is targeted.
            UpdateAuxSlotsWithinRadius(radius + 1, HexUtils.Columns);
            if (tmpSlots.Count == 0)
            {
                return null;
            }
            int index = Stage.Current.Rand.RangeInt(0, tmpSlots.Count);
            return tmpSlots[index];
        }

        /// <summary>
        /// The projectile flies at speed 2000. On arrival the slot goes through the base checks
        /// again, since its block may have changed in flight, and then the visual is released.
        /// </summary>
        private void FireProjectile(Slot toSlot)
        {
            GameObject projectileVisual = ObjectPool.Instance.SpawnObject(projectileEffectPrefab, Monster.Position);
            StageMonsterProjectile.Create(projectileVisual, Monster.Position, toSlot, 2000f, delegate(StageMonsterProjectile projectile)
            {
                DestroyBlock(projectile.ToSlot, timeReduction);
                ObjectPool.Instance.ReleaseObject(projectile.Visual);
                Transform vfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, projectile.to).transform;
                vfx.localScale = Vector3.one;
            });
        }
    }

    //
    // SPP_BLOCK_INCREASE_REQ_JET_COUNT
    //
    public class MonsterSkill_SPP_BLOCK_INCREASE_REQ_JET_COUNT : MonsterSkill
    {
        public GameObject projectileFxPrefab;

        private float activateProbability;
        private int reqJetCount;

        public override void Initialize(StageMonster monster)
        {
            base.Initialize(monster);
            SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];
            activateProbability = levelProps.Params[0].GetFloat() / 100f;
            // Params[0] is an activation chance in percent and Params[1] the extra jets required.
            // One is added, so a value of 2 gives 3.
            reqJetCount = levelProps.Params[1].GetInt() + 1;
        }

        public override void OnMonsterKilled(DamageMetadata meta)
        {
            base.OnMonsterKilled(meta);
            IsActive = false;
        }

        public override void Activate()
        {
            base.Activate();
            // NextDouble returns a value in [0, 1), so a probability of 0.3 keeps the skill active
            // about 30 percent of the time.
            if (activateProbability < (float)Stage.Current.Rand.Rand.NextDouble())
            {
                IsActive = false;
                return;
            }
        }

        public override void Tick(float dt)
        {
            if (!IsActive)
            {
                return;
            }
            // Offers random blocks; accepting a hero block targets its slot and ends the skill. If
            // none is accepted, IsActive stays true and the next tick tries again.
            StageUtils.ProcessRandomBlocks(delegate(Block block)
            {
                if (block.Type != BlockType.BTY_HERO)
                {
                    return false;
                }
                SpawnLockBlock(block.Slot);
                IsActive = false;
                return true;
            });
        }

        private void SpawnLockBlock(Slot toSlot)
        {
            GameObject projectileFx = ObjectPool.Instance.SpawnObject(projectileFxPrefab, Monster.Position);
            // On arrival a jet lock block is allocated at the target and given the required jet
            // count. It is wrapped around the slot's current block, whose connections are set to
            // 0, and takes that block's place in the slot.
            StageMonsterProjectile.Create(projectileFx, Monster.Position, toSlot, 2000f, delegate(StageMonsterProjectile projectile)
            {
                ObjectPool.Instance.ReleaseObject(projectileFx);
                JetLockBlock lockBlock = (JetLockBlock)BlockPool.Instance.Allocate(BlockType.BTY_JET_LOCK_BLOCK, BlockId.BBS_JET_LOCK_BLOCK, toSlot.Position);
                lockBlock.Initialize(reqJetCount);
                lockBlock.Position = projectile.ToSlot.Position;
                lockBlock.SetBlock(projectile.ToSlot.block);
                projectile.ToSlot.block.SetConnections(0);
                projectile.ToSlot.block = lockBlock;
                ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombAppear, projectile.ToSlot.Position);
            });
        }
    }
}
