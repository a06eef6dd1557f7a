/*
 * Temporarily makes several randomly chosen block colors match as one. On activation it picks up
 * to numColors colors from the stage's drop list and shows them in a hint panel. It then gives
 * every detonatable board block of those colors the first chosen color's Id2, while keeping its
 * real Id. The first match jet after a conversion spends one charge and restores the real Id2 and
 * color through AftermathReset. When the board next goes idle, another conversion is queued if
 * charges remain; otherwise a half-second exit is scheduled. While active, the tick cycles the
 * converted blocks' tint through the chosen colors once per second and clears their connections;
 * handlers are added in ActivateFunction and removed in Deactivate.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class Skill_SPP_CONNECT_MULTI_COLORS : Skill
    {
        private const float colorChangeDuration = 1.0f;
        /// <summary>
        /// Remaining conversions, from rank param 0. One is spent per jet that follows a
        /// conversion, and the skill ends at the first board idle where it is zero or less.
        /// </summary>
        private int count;
        /// <summary>
        /// Requested number of colors, from rank param 1. GetCommonBlocks lowers it to the drop
        /// list size.
        /// </summary>
        private int numColors;
        private float delayToExit;
        /// <summary>
        /// Set by OnBoardIdle and consumed by the next tick in the Play state, so a reconversion
        /// waits until the board has settled.
        /// </summary>
        private bool allowConvert;
        private int colorIdx;
        private float colorChangeTime;
        /// <summary>
        /// True between a conversion and the next match jet. OnMatchGroupsJet clears it, so a jet
        /// spends a charge only when a conversion preceded it.
        /// </summary>
        private bool isMixed;
        private static readonly Vector3 blockHintPortraitPos = new Vector3(160f, 360f, UIDepthDefinition.SkillScreenVfx);
        private static readonly Vector3 blockHintLandscapePos = new Vector3(250f, 110f, UIDepthDefinition.SkillScreenVfx);
        private Block template;
        private ex3DSprite blockHintBackground;
        private SpriteRenderer[] blockImages;
        /// <summary>
        /// Blocks whose Id2 was overwritten; for a LockTapBlock the inner locked block is stored
        /// instead. Entries that became null are pruned by the tick.
        /// </summary>
        private List<Block> affectedBlocks = new List<Block>();
        /// <summary>
        /// Colors picked for this activation. Index 0 is the color every converted block gets as
        /// Id2.
        /// </summary>
        private List<BlockDesc> commonBlocks = new List<BlockDesc>();

        public Skill_SPP_CONNECT_MULTI_COLORS(SkillProperties props, int level)
           : base(props, level)
        {
        }

        #region Hint

        /// <summary>
        /// Builds the hint panel once per skill instance; later calls return early, so the image
        /// count stays that of the first activation. The panel borrows the stage timer bar's
        /// texture, hangs under the bottom-centre anchor and starts hidden.
        /// </summary>
        private void InitializeBlockHint(int blockCount)
        {
            if (blockHintBackground != null)
            {
                return;
            }

            blockHintBackground = new GameObject().AddComponent<ex3DSprite>();
            blockHintBackground.name = "Block Hint";
            blockHintBackground.spriteType = exSpriteType.Sliced;
            blockHintBackground.customSize = true;
            blockHintBackground.width = 250;
            blockHintBackground.height = 120;
            blockHintBackground.textureInfo = Hud.Instance.stageTimer.bottle.transform.FindChild("Bar").GetComponent<ex3DSprite>().textureInfo;
            LoadAnchor();
            blockHintBackground.transform.parent = AnchorTransforms[(int)Anchor.BotCenter];
            // The hero block template is loaded once, and only its sprite is cloned for each hint
            // image.
            if (template == null)
            {
                template = BlockPool.Instance.Load(BlockType.BTY_HERO);
            }

            blockImages = new SpriteRenderer[blockCount];
            Vector3 scale = new Vector3(.4f, .4f, 1f);
            float space = 70;
            // More than three images use a wider panel, a smaller scale and tighter spacing so
            // they still fit.
            if (blockCount > 3)
            {
                scale.x = .35f;
                scale.y = .35f;
                blockHintBackground.width = 320;
                space = 56;
            }

            // Centres the row on the panel. With 3 images and space 70, start is -70 and the
            // images sit at -70, 0 and 70. With 4 images and space 56 they sit at -84, -28, 28 and
            // 84.
            float start = (((blockCount - 1) * space) / -2f);
            for (int i = 0; i < blockCount; i++)
            {
                blockImages[i] = (SpriteRenderer)UnityEngine.Object.Instantiate(template.sprite);
                blockImages[i].transform.parent = blockHintBackground.transform;
                blockImages[i].transform.localScale = scale;
                blockImages[i].transform.localPosition = new Vector3(start, 0, 0);
                start += space;
            }

            blockHintBackground.gameObject.SetActive(false);
        }

        /// <summary>
        /// Runs when the board settles, and an empty board is ignored. Otherwise it arms the exit
        /// delay when no charges remain, or requests a reconversion for the tick.
        /// </summary>
        private void OnBoardIdle()
        {
            if (Stage.Current.Logic.IsBoardEmpty())
            {
                return;
            }

            if (count <= 0)
            {
                delayToExit = 0.5f;
            }
            else
            {
                allowConvert = true;
            }
        }

        /// <summary>
        /// Only the first jet after a conversion counts. It clears isMixed, spends a charge,
        /// refreshes the hint with the count floored at zero, and returns every affected block to
        /// its real color id.
        /// </summary>
        private void OnMatchGroupsJet(List<Group> groups)
        {
            if (isMixed)
            {
                isMixed = false;
                count--;
                UpdateHint(Rank, Mathf.Max(0, count), numColors);
                AftermathReset();
            }
        }

        /// <summary>
        /// Only the two landscape and two portrait values move the panel; any other orientation
        /// leaves it where it is.
        /// </summary>
        private void OnOrientationChange(DeviceOrientation orientation)
        {
            switch (orientation)
            {
                case DeviceOrientation.LandscapeLeft:
                case DeviceOrientation.LandscapeRight:
                    blockHintBackground.transform.localPosition = blockHintLandscapePos;
                    break;
                case DeviceOrientation.Portrait:
                case DeviceOrientation.PortraitUpsideDown:
                    blockHintBackground.transform.localPosition = blockHintPortraitPos;
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Undoes a conversion by copying each block's Id back into Id2 and repainting it with that
        /// id's configured color, then forgets the blocks. Null entries are skipped.
        /// </summary>
        private void AftermathReset()
        {
            for (int i = 0; i < affectedBlocks.Count; i++)
            {
                if (affectedBlocks[i] == null)
                {
                    continue;
                }

                affectedBlocks[i].Id2 = affectedBlocks[i].Id;
                Color newColor = GameConfig.Instance.GetBlockIdColor(affectedBlocks[i].Id);
                affectedBlocks[i].sprite.color = newColor;
            }

            affectedBlocks.Clear();
        }

        /// <summary>
        /// Order matters: a pending exit skips all other work; otherwise a queued conversion runs
        /// first, then the tint cycle and connection clearing.
        /// </summary>
        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);

            // exit delay case
            if (delayToExit > 0)
            {
                delayToExit -= dt;
                if (delayToExit <= 0)
                {
                    Deactivate();
                }

                return;
            }

            // convert if allowed
            if (allowConvert)
            {
                // The conversion waits for the Play state, and allowConvert stays set until then.
                if (Stage.Current.State == StageState.Play)
                {
                    allowConvert = false;
                    ConvertBlockToSame();
                }
            }

            // color change cycle
            bool allowColorChange = false;
            Color color = Color.white;
            // colorChangeTime starts at one second on activation. Each time it runs out the index
            // advances (with 3 colors: 0, 1, 2, 0), and every affected block gets that color's
            // tint on this tick only.
            if (colorChangeTime > 0 && commonBlocks.Count > 0)
            {
                colorChangeTime -= dt;
                if (colorChangeTime <= 0)
                {
                    colorChangeTime = colorChangeDuration;
                    colorIdx = ((++colorIdx) % commonBlocks.Count);
                    allowColorChange = true;
                    color = GameConfig.Instance.GetBlockIdColor(commonBlocks[colorIdx].Id);

                    // this event is called when color changed
                    AudioUtils.FireCustomEvent("BlockConnect");
                }
            }

            // Walks backwards so that removing null entries doesn't skip items. Converted blocks
            // have their connections reset every tick, even when no color change is due.
            for (int i = affectedBlocks.Count - 1; i >= 0; i--)
            {
                if (affectedBlocks[i] == null)
                {
                    affectedBlocks.RemoveAt(i);
                    continue;
                }

                if (affectedBlocks[i].IsConnected)
                {
                    affectedBlocks[i].SetConnections(0);
                }

                if (allowColorChange)
                {
                    affectedBlocks[i].sprite.color = color;
                }
            }
        }

        /// <summary>
        /// Reads count and numColors for the rank, builds and fills the hint, converts once
        /// immediately, reopens input and matching, and subscribes to jet, idle and orientation
        /// events. The hint must exist before GetCommonBlocks, which tints its images.
        /// </summary>
        protected override void ActivateFunction()
        {
            base.ActivateFunction();

            count = GetParam(Rank, 0).GetInt();
            numColors = GetParam(Rank, 1).GetInt();

            Debug.Log("count: " + count + " | NumColors: " + numColors);

            InitializeBlockHint(numColors);
            UpdateHint(Rank, count, numColors);
            GetCommonBlocks();
            ConvertBlockToSame();

            Stage.Current.Board.InputEnabled = true;
            Stage.Current.Logic.IsBlockMatchingEnabled = true;
            Hud.Instance.darkField.gameObject.SetActive(false);
            // Resets state from a previous run so an old exit delay or color index doesn't carry
            // over.
            delayToExit = 0f;
            colorIdx = 0;
            colorChangeTime = colorChangeDuration;
            blockHintBackground.gameObject.SetActive(true);
            OnOrientationChange(FluidUICamera.GetFluidUICamera().currentOrientation);

            Stage.Current.Board.MatchGroupsJetEvent += OnMatchGroupsJet;
            Stage.Current.Logic.BoardIdleEvent += OnBoardIdle;
            FluidUICamera.GetFluidUICamera().onOrientationChange += OnOrientationChange;
        }

        /// <summary>
        /// Unsubscribes the handlers added on activation, hides the hint, and restores any
        /// still-converted blocks before the base class finishes.
        /// </summary>
        protected override void Deactivate()
        {
            Stage.Current.Board.MatchGroupsJetEvent -= OnMatchGroupsJet;
            Stage.Current.Logic.BoardIdleEvent -= OnBoardIdle;
            FluidUICamera.GetFluidUICamera().onOrientationChange -= OnOrientationChange;
            if (blockHintBackground != null)
            {
                blockHintBackground.gameObject.SetActive(false);
            }

            AftermathReset();
            base.Deactivate();
        }

        /// <summary>
        /// Picks numColors entries from a copy of the drop list by repeated random removal, so no
        /// entry is picked twice. For example, 5 drop entries and numColors 3 give 3 random,
        /// different entries; with an empty drop list nothing is picked.
        /// </summary>
        private void GetCommonBlocks()
        {
            commonBlocks.Clear();

            if (Stage.Current.Logic.DropBlocks.Count < numColors)
            {
                numColors = Stage.Current.Logic.DropBlocks.Count;
            }

            List<BlockDesc> coloredBlock = new List<BlockDesc>(Stage.Current.Logic.DropBlocks);
            for (int i = coloredBlock.Count - 1; i >= 0; i--)
            {
                int idx = Random.Range(0, coloredBlock.Count);
                BlockDesc pick = coloredBlock[idx];
                coloredBlock.RemoveAt(idx);
                commonBlocks.Add(pick);

                if (commonBlocks.Count >= numColors)
                {
                    break;
                }
            }

            // Only the first commonBlocks.Count hint images are tinted; any further images keep
            // their previous color.
            for (int i = 0; i < commonBlocks.Count; i++)
            {
                blockImages[i].color = GameConfig.Instance.GetBlockIdColor(commonBlocks[i].Id);
            }
        }

        /// <summary>
        /// Marks the skill as mixed even when nothing matches. Each detonatable block of a chosen
        /// color gets the first chosen color as Id2 and plays the block visual, and the break
        /// converts each block at most once.
        /// </summary>
        private void ConvertBlockToSame()
        {
            isMixed = true;
            bool hasConverted = false;
            foreach (Slot slot in Stage.Current.Board.Slots)
            {
                if (null == slot || null == slot.block || !slot.block.CanDetonate)
                {
                    continue;
                }

                for (int i = 0; i < commonBlocks.Count; i++)
                {
                    if (slot.block.Id != commonBlocks[i].Id)
                    {
                        continue;
                    }

                    LockTapBlock lockTapBlock = slot.block as LockTapBlock;
                    if (lockTapBlock != null)
                    {
                        if (lockTapBlock.LockedBlock != null)
                        {
                            // For a LockTapBlock, the inner locked block, if any, is the one
                            // tracked and later restored.
                            affectedBlocks.Add(lockTapBlock.LockedBlock);
                        }
                    }
                    else
                    {
                        affectedBlocks.Add(slot.block);
                    }

                    slot.block.wasSkillModified = true;
                    slot.block.Id2 = commonBlocks[0].Id;
                    PlayBlockVisual(Rank, slot.block);
                    hasConverted = true;
                    break;
                }
            }

            // The sounds fire once per conversion pass, and only if at least one block changed.
            if (hasConverted)
            {
                AudioUtils.FireCustomEvent("BlockChargeTail");
                AudioUtils.FireCustomEvent("BlockCombo");
            }
        }
    }
}
