/*
 * Defines a reward coin block and the props that choose its look. Initialize picks a visual type,
 * either the one from props or a random roll among coin bag, big coin and plain coin, and
 * SetVisual shows it. Match-streak bonuses turn on the sub coin and lay both coins out as an
 * offset pair. On removal SpawnCoin launches a flying coin whose amount comes from the custom
 * value or the visual type, multiplied by the streak bonus plus one.
 */
using System;
using TelreVo.Game.Shared;
using UnityEngine;


namespace TelreVo
{
    public class BlockProps_BTY_COIN : BlockProperties
    {
        public eCoinVisualType Type { get; set; }
    }

    public class CoinBlock : Block
    {
        /// <summary>
        /// Offsets and scale factors for the two-coin layout shown while a streak bonus is active.
        /// The main coin sits up-left and the sub coin down-right.
        /// </summary>
        private static Vector3 MatchStreakMainLocalPosition = new Vector3(-15f, 15f, -0.4f);
        private static Vector3 MatchStreakSubLocalPosition = new Vector3(15f, -15f, -0.2f);
        private static Vector3 MatchStreakMainLocalScale = new Vector3(0.8f, 0.8f, 1f);
        private static Vector3 MatchStreakSubLocalScale = new Vector3(0.7f, 0.7f, 1f);

        /// <summary>
        /// 설치되는 코인의 종류
        /// </summary>
        public eCoinVisualType VisualType { get; private set; }

        /// <summary>
        /// 커스텀 코인 획득값이 설정되어 있다면 0보다 큰 값이 됨.
        /// 빈 값은 0으로 채워지게 됨.
        /// </summary>
        public int CustomCoinValue { get; set; }

        /// <summary>
        /// 설치될 보상 코인 GFX
        /// </summary>
        public SpriteRenderer MainCoin;

        public SpriteRenderer SubCoin;
        public Sprite[] AllVisuals;

        public CoinBlock() : base(BlockType.BTY_COIN)
        { }

        protected override void Awake()
        {
            base.Awake();
        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            var property = (BlockProps_BTY_COIN)props;
            base.Initialize(id, props);

            IsMatchingEnabled = true;
            CanBeTakenByMonster = false;

            // A null props or a RANDOM type rolls a value from 0 to 100 against the drop
            // percentages. Below the bag percent the block becomes a coin bag, the next big-coin
            // percent's worth gives a big coin, and anything above gives a plain coin.
            if (props == null || property.Type == eCoinVisualType.RANDOM)
            {
                var dice = UnityEngine.Random.value * 100f;
                if (dice < GameDefinitions.DEF_STAGE_BONUS_COIN_BAG_DROP_PERCENT)
                {
                    this.SetVisual(eCoinVisualType.COIN_BAG);
                }
                else
                {
                    // Subtracting the bag percent shifts the roll so the big-coin range starts at
                    // zero. With bag percent B and big percent G, rolls from B to B+G land on a
                    // big coin.
                    dice -= GameDefinitions.DEF_STAGE_BONUS_COIN_BAG_DROP_PERCENT;
                    if (dice < GameDefinitions.DEF_STAGE_BONUS_COIN_BIG_DROP_PERCENT)
                    {
                        this.SetVisual(eCoinVisualType.BIG_COIN);
                    }
                    else
                    {
                        this.SetVisual(eCoinVisualType.COIN);
                    }
                }
            }
            else
            {
                this.SetVisual(property.Type);
            }
        }

        public void SetVisual(eCoinVisualType visual_type)
        {
            this.VisualType = visual_type;

            // The enum value indexes AllVisuals, and values past the end are clamped to the last
            // sprite.
            int idx = (int)visual_type;
            if (idx >= this.AllVisuals.Length)
            {
                idx = this.AllVisuals.Length - 1;
            }

            this.MainCoin.sprite = this.AllVisuals[idx];
            this.SubCoin.sprite = this.AllVisuals[idx];
            // The sub coin stays hidden until AddMatchStreakBonus shows it.
            this.SubCoin.gameObject.SetActive(false);
        }

        /// <summary>
        /// Base scale for each visual type, later multiplied by the streak layout scales.
        /// </summary>
        private Vector3 GetCoinScale(eCoinVisualType visual_type)
        {
            switch (this.VisualType)
            {
                case eCoinVisualType.BIG_COIN: return new Vector3(0.5f, 0.5f, 1f);
                case eCoinVisualType.COIN_BAG: return new Vector3(0.55f, 0.55f, 1f);
                default: return new Vector3(0.35f, 0.35f, 1f);
            }
        }

        public override void AddMatchStreakBonus(int bonus, bool spawnFlyingSub, bool forceAllow)
        {
            base.AddMatchStreakBonus(bonus, spawnFlyingSub, forceAllow);

            // Only positive bonuses are added, and only when the streak visual exists.
            if ( (0 < bonus) && (null != this.matchStreakVisual) )
            {
                this.MatchStreakBonus += bonus;
            }

            if ( 0 < this.MatchStreakBonus )
            {
                this.matchStreakVisual.gameObject.SetActive(true);
                this.matchStreakVisual.SetBonus(this.MatchStreakBonus);
                this.matchStreakVisual.Sync();

                var t = GetCoinScale(this.VisualType);

                if ( !this.MainCoin.gameObject.activeSelf ) this.MainCoin.gameObject.SetActive(true);
                this.MainCoin.transform.localPosition = MatchStreakMainLocalPosition;
                // Scale is the streak factor times the coin's base scale. For a big coin the main
                // coin gets 0.8 × 0.5 = 0.4 and the sub coin 0.7 × 0.5 = 0.35.
                this.MainCoin.transform.localScale = new Vector3(MatchStreakMainLocalScale.x * t.x, 
                    MatchStreakMainLocalScale.y * t.y, MatchStreakMainLocalScale.z * t.z);

                if (!this.SubCoin.gameObject.activeSelf) this.SubCoin.gameObject.SetActive(true);
                this.SubCoin.transform.localPosition = MatchStreakSubLocalPosition;
                this.SubCoin.transform.localScale = new Vector3(MatchStreakSubLocalScale.x * t.x,
                    MatchStreakSubLocalScale.y * t.y, MatchStreakSubLocalScale.z * t.z);

                this.EnableShake(true, 40f, 0.5f);
                this.PlayScaleOneShot(-15.5f);
            }
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            base.OnRemoved(group, blockIndex, subBlockIndex);
            
            SpawnCoin();
        }

        /// <summary>
        /// Points this block at another id and props and recolors it without running Initialize.
        /// The visual type, custom coin value and the Initialize flags stay as they were.
        /// </summary>
        public void ChangeTo(BlockId id, BlockProperties props)
        {
            this.Id = id;
            this.Props = props;

            this.ParentBlock = null;

            this.color = GameConfig.Instance.GetBlockIdColor(id);
            this.sprite.color = color;
            
            for (int i = 0; i < this.Connectors.Count; i++)
            {
                this.Connectors[i].sprite.color = color;
            }

            InitializeVfx();
        }

        /// <summary>
        /// Does nothing on match-streak removal. The streak bonus is paid instead through the
        /// multiplier in SpawnCoin.
        /// </summary>
        public override void OnRemovedMatchStreak(Group group, int blockIndex, int subBlockIndex)
        {
            return;
        }
        
        private void SpawnCoin()
        {
            var coinPos = this.Position;
            coinPos.z = -50f;

            // A positive CustomCoinValue wins. Otherwise the amount is 1 for a plain coin, or the
            // big-coin or bag constant for those types.
            int amt = 1;
            if ( 0 < this.CustomCoinValue )
            {
                amt = this.CustomCoinValue;
            }
            else
            {
                if (this.VisualType == eCoinVisualType.BIG_COIN) amt = (int)GameDefinitions.DEF_COIN_BIG_COIN_AMT;
                if (this.VisualType == eCoinVisualType.COIN_BAG) amt = (int)GameDefinitions.DEF_COIN_BAG_COIN_AMT;
            }

            // The same position is passed as both start and end. The amount is multiplied by the
            // streak bonus plus one, so a custom value of 3 with bonus 2 gives 9.
            UIFlyingCoin.Create(coinPos, coinPos, 
                Vector3.zero, 
                Stage.Current.Rand.RangeFloat(0.75f, 1f),
                0f, amt * (this.MatchStreakBonus + 1), eFlyingCoinVisual.NULL);
        }

    } // class CoinBlock
} // namespace TelreVo
