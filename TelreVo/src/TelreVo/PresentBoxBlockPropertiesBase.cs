/*
 * Editable drop settings for present box blocks: the chance and details for dropping a character,
 * coins or a block, with the block given by type, id and serialized props.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class PresentBoxBlockPropertiesBase : BlockProperties
    {
        /// <summary>
        /// Describes the block to drop; its properties are carried as a JSON string.
        /// </summary>
        public class PresentBlock
        {
            public BlockType Type { get; set; }
            public BlockId Id { get; set; }
            public string PropsJson { get; set; }
        }

        public eCharacterId CharId { get; set; }
        /// <summary>
        /// Each of the three drop percents allows 0 to 100 in the editor.
        /// </summary>
        [EditorInt( "CharDropPercent", 0, 100 )]
        public int CharDropPercent { get; set; }
        [EditorInt( "Radius", 0, int.MaxValue )]
        public int Radius { get; set; }
        public int CharLevel { get; set; }
        public int CharSkillLevel { get; set; }

        [EditorInt( "CoinDropPercent", 0, 100 )]
        public int CoinDropPercent { get; set; }
        public int CoinAmount { get; set; }

        [EditorInt( "BlockDropPercent", 0, 100 )]
        public int BlockDropPercent { get; set; }
        public PresentBlock Block { get; set; }
    }
}
