/*
 * Holds a character id, a stage id and a count as editable unlock properties.
 */
using UnityEngine;
using TelreVo.Game.Shared;   //eCharacterId

namespace TelreVo
{
    public class UnlockProps_URT_STAGE_KILL_CHAR_COUNT : UnlockProperties
    {
        public eCharacterId CharId { get; set; }
        public eStageId Stage { get; set; }
        public int Count { get; set; }
    }
}
