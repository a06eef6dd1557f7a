/*
 * Holds tunable colours and gameplay numbers on a scene MonoBehaviour, reached through a static
 * Instance. Awake registers the first instance and copies block colours 1–5 into element colours
 * 1–5, so after Awake those element entries match the block table. OnDestroy clears Instance only
 * for the registered object. The getters map block ids, element types or indexes to colours. Block
 * and element lookups index by enum value, face colours use a switch over six BBS ids, and floor
 * and area lookups fall back to index 0.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class BlockIdColor
    {
        public BlockId blockId;
        public Color color;
    }

    public class GameConfig : MonoBehaviour
    {
        public float MinAttackSpeed;
        public float MaxAttackSpeed;

        /// <summary>
        /// GetBlockIdColor indexes this by BlockId's integer value, so its length must exceed every
        /// id looked up.
        /// </summary>
        public Color[] blockIdColors = new Color[87];
        public Color[] elementColors = new Color[6];
        public Color[] elementFaceColors = new Color[6];
        public Color[] switchFloorColors = new Color[7];
        public Color[] areaColors = new Color[10];

        public float NormalJetIceBreakDelay = 0.38f;
        public float NormalJetAttackJumpSpeed = 1.8f;

        public float MonsterTossTeleportDuration = 0.15f;
        public float MonsterTossTeleportHeight = 100f;
        public float MonsterTossTeleportScaleAdditive = 0.5f;

        public static GameConfig Instance
        {
            get; private set;
        }

        public void Awake()
        {
            // A second GameConfig leaves Instance unchanged but still copies the colours within
            // its own arrays.
            if (Instance == null)
            {
                Instance = this;
            }

            // Element entry 0 is not copied and keeps its Inspector value.
            elementColors[1] = blockIdColors[1];
            elementColors[2] = blockIdColors[2];
            elementColors[3] = blockIdColors[3];
            elementColors[4] = blockIdColors[4];
            elementColors[5] = blockIdColors[5];
        }

        void OnDestroy()
        {
            // Clears Instance only when this object is the one stored.
            if (Instance == this)
            {
                Instance = null;
            }
        }
        // Use this for initialization
        void Start()
        {
        }

        public Color GetBlockIdColor(BlockId id)
        {
            return blockIdColors[(int)id];
        }

        public Color GetElementColor(eElementTypeId elementType)
        {
            return elementColors[(int)elementType];
        }

        public Color GetElementFaceColor(BlockId blockId)
        {
            switch (blockId)
            {
            case BlockId.BBS_FIRE:
               return elementFaceColors[0];
            case BlockId.BBS_WATER:
               return elementFaceColors[1];
            case BlockId.BBS_TREE:
               return elementFaceColors[2];
            case BlockId.BBS_FRIEND:
               return elementFaceColors[3];
            case BlockId.BBS_LIGHT:
               return elementFaceColors[4];
            case BlockId.BBS_DARK:
               return elementFaceColors[5];
            // Any id outside the six BBS elements gets white.
            default:
               return Color.white;
            }
        }

        public Color GetSwitchFloorColor(int index)
        {
            // With seven entries, index 7 or -1 both return switchFloorColors[0].
            if (index < 0 || index >= switchFloorColors.Length)
            {
                index = 0;
            }
            return switchFloorColors[index];
        }
        public Color GetAreaColor(int index)
        {
            if (index < 0 || index >= areaColors.Length)
            {
                index = 0;
            }
            return areaColors[index];
        }
    }
}
