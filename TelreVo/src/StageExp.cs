/*
 * Tracks, for each spawned monster id, a record of its character, its skill level and per-element
 * counts of main and sub heroes. OnMonsterSpawned creates the record and seeds those counts from
 * the current stage's drop blocks. OnMonsterLevelUp and IncrementBlockRemoved later act on a
 * record by its id.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class StageExp
{
    // constructor
    public StageExp()
    {
        this.Records = new Dictionary<int, AttackerRecordDto>();
    }

    public Dictionary<int, AttackerRecordDto> Records { get; set; }

    //----------------------
    // function calls
    //----------------------

    public int GetId()
    {
        // Returns the record count, which is the next free id when ids are assigned 0, 1, 2 in
        // spawn order.
        return this.Records.Count;
    }

    public void OnMonsterSpawned(
        int id,
        eCharacterId characterId,
        int skillLevel)
    {
        AttackerRecordDto record = new AttackerRecordDto{ CharId = characterId, SkillLevel = skillLevel };
        // Dictionary.Add throws ArgumentException when the id is already recorded.
        this.Records.Add(id, record);
        DistributeToAllPlayingHeroes(record);
    }

    private void DistributeToAllPlayingHeroes(AttackerRecordDto record)
    {
        TelreVo.StageLogic stageLogic = TelreVo.Stage.Current.Logic;
        for (int i = 0; i < stageLogic.DropBlocks.Count; ++i)
        {
            TelreVo.BlockDesc block = stageLogic.DropBlocks[i];
            // Coin blocks carry no hero and are skipped.
            if (block.Id == TelreVo.Game.Shared.BlockId.BBS_COIN) { continue; }

            TelreVo.Game.Shared.eElementTypeId element = TelreVo.StageLogic.GetElementFromBlockId(block.Id);

            TelreVo.StageHero hero = TelreVo.CharacterPool.Instance.GetHeroTemplate(
                                                                    block.Id,
                                                                    TelreVo.CharacterRole.Main);
            // Each non-coin drop block adds one to its element slot for each role that has a
            // non-rental hero template. For example, two blocks of one element with both roles
            // filled add 2 to main and 2 to sub.
            if (hero != null && !hero.IsRentalEgg)
            {
                record.AttackersMain[(int)element] += 1;
            }

            hero = TelreVo.CharacterPool.Instance.GetHeroTemplate(
                                                      block.Id,
                                                      TelreVo.CharacterRole.Sub);
            if (hero != null && !hero.IsRentalEgg)
            {
                record.AttackersSub[(int)element] += 1;
            }
        }
    }

    public void IncrementBlockRemoved(TelreVo.Block block, bool main, int id)
    {
        // Coin blocks never count toward either role.
        if (block.Id == TelreVo.Game.Shared.BlockId.BBS_COIN) { return; }

        if( main )
        {
            this.IncrementAttackerMain(block.ElementType(), id);
        }
        else
        {
            this.IncrementAttackerSub(block.ElementType(), id);
        }
    }

    public void OnMonsterLevelUp(int id, int skillLevel)
    {
        AttackerRecordDto record = null;
        // Unknown ids are ignored.
        if( this.Records.TryGetValue(id, out record) )
        {
            record.SkillLevel = skillLevel;
        }
    }

    public void IncrementAttackerMain(
        eElementTypeId element,
        int id)
    {
    }

    public void IncrementAttackerSub(
        eElementTypeId element,
        int id)
    {
    }
}
