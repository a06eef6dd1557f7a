/*
 * Attaches a count label to the block under a drag and places pooled coin-bomb hint objects on
 * blocks of matching groups. AssignBlock parents this object to the chosen block and restarts the
 * pop, SetCount updates the shown total, and Tick bounces the label for 0.3 seconds.
 * UpdateBlockHint ranks each group by its size and marks the group's last block after sorting.
 * blockCoins records each block given a hint, so ClearAllHints and Release (through Commit) can
 * return those objects to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

using System;

using TelreVo.Game.Shared;

public class DragCountHint : MonoBehaviour
{
    private const float PopDuration = 0.3f;
    public UITextMeshShadow textCount;
    public SpriteRenderer bomb;
    public ex3DSprite coin;
    public GameObject coinBomb;

    public GameObject[] bombLevels;

    float PopHeight = 100.0f;

    float timer;

    TelreVo.Block selectedBlock;
    TelreVo.Block touchBlock;
    Vector3 countLabelOffset;
    int count;

    /// <summary>
    /// Blocks whose hintGroup holds a spawned hint. ClearAllHints and Commit empty this list, and
    /// RefreshBlockHint removes single entries.
    /// </summary>
    List<TelreVo.Block> blockCoins;

    private void Awake()
    {
        this.blockCoins = new List<TelreVo.Block>();
    }

    public void Initialize(TelreVo.StageLogic logic)
    {
        return;
    }

    public void Shutdown(TelreVo.StageLogic logic)
    {
        return;
    }

    public void Tick(float dt)
    {
        // Release sets timer to PopDuration, so a released label stays still. Unlike CountHint,
        // the label is not hidden here when the pop ends.
        if (this.timer >= PopDuration || this.textCount == null)
        {
            return;
        }

        this.timer += dt;

        Vector3 offset = Vector3.one;
        offset.y = TelreVo.BoardVfx.Instance.genericBoing.Evaluate(this.timer / PopDuration) * PopHeight;
        offset.z = -22.0f;

        this.textCount.transform.localPosition = offset;
    }

    public void AssignTouchBlock(TelreVo.Block block)
    {
        touchBlock = block;
    }

    public void AssignBlock(TelreVo.Block block)
    {
        // Reassigning the same block returns early, so the pop does not restart while the drag
        // stays on one block.
        if (this.selectedBlock == block || this.gameObject == null)
        {
            return;
        }

        this.transform.parent = block.gameObject.transform;
        this.transform.localPosition = Vector3.zero;
        this.transform.localScale = Vector3.one;
        this.textCount.transform.localPosition = Vector3.zero;
        this.bomb.transform.localPosition = Vector3.zero;
        this.coin.transform.localPosition = Vector3.zero;

        selectedBlock = block;
        timer = 0;

        // Blocks holding Characters get a negative pop height, so the label dips instead of
        // rising. The same value sets the offset of the touched block's coin hint.
        if (block.Characters != null && block.Characters.Count > 0)
        {
            this.PopHeight = -50.0f;
        }
        else
        {
            this.PopHeight = 100.0f;
        }
    }

    public void Release(Transform parent)
    {
        if(this.selectedBlock == null)
        {
            return;
        }

        this.selectedBlock = null;

        this.transform.parent = parent;
        // Timer at PopDuration makes Tick return at once until AssignBlock or SetCount resets it.
        this.timer = PopDuration;

        this.textCount.gameObject.SetActive(false);
        this.count = 0;

        // Hints on unlocked slots are released and hints on locked slots are re-centred, and
        // blockCoins ends empty either way.
        this.Commit();
    }

    public void RefreshBlockHint(TelreVo.Group group)
    {
        // Existing hints are released first because CreateCoinBombHint skips blocks whose
        // hintGroup is already set. The rebuild passes ignoreSelected true, so no touch-block
        // offset is applied.
        for (int i = 0; i < group.blocks.Count; ++i)
        {
            var block = group.blocks[i].block;

            if (block.hintGroup != null)
            {
                ObjectPool.Instance.ReleaseObject(block.hintGroup);
                block.hintGroup = null;

                this.blockCoins.Remove(block);
            }
        }
        UpdateBlockHint(group, true);
    }

    public void UpdateBlockHint(TelreVo.Group group, bool ignoreSelected = false)
    {
        if(group.isAutoMatch){
            return ;
        }

        // Sorting by clearPriority decides which block ends up last and so which one gets the
        // hint. It also reorders group.blocks in place for everything else sharing the group.
        group.blocks.Sort((l, r)=>{
            return l.clearPriority.CompareTo(r.clearPriority);
        });

        int matchCount = 0;
        int bombRank = -1;
        // matchCount always equals i+1, so the rank held at the last index depends only on the
        // group's size. A group whose size meets only the DEF_MIN_JET_SIZE_SPAWN_BOMB threshold
        // ends with rank 0. Groups below every threshold keep -1 and get no hint.
        for (int i = 0; i < group.blocks.Count; ++i)
        {
            var block = group.blocks[i].block;
            matchCount++;
            if(matchCount >= GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_LEGEND_BOMB){
                bombRank = 4;
            } else if(matchCount >= GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_ULTRA_BOMB){
                bombRank = 3;
            } else if(matchCount >= GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_SUPER_BOMB){
                bombRank = 2;
            } else if(matchCount >= GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_CROSS_BOMB){
                bombRank = 1;
            } else if(matchCount >= GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_BOMB){
                bombRank = 0;
            }

            if(bombRank > -1 && i == group.blocks.Count -1){
                CreateCoinBombHint(block, bombRank, ignoreSelected);
            }
        }
    }

    private void CreateCoinHint(TelreVo.Block block, bool ignoreSelected){
        if (block.hintGroup == null && this.blockCoins != null)
        {
            var coinHint = ObjectPool.Instance.SpawnObject(this.coin.gameObject, block.Position + Vector3.forward * -50.0f, block.cachedTransform);
            coinHint.SetActive(true);
            coinHint.transform.localScale = Vector3.one;

            if (!ignoreSelected && block == this.touchBlock)
            {
                coinHint.transform.localPosition += Vector3.up * PopHeight + Vector3.right * 55.0f;
            }

            block.hintGroup = coinHint;
            this.blockCoins.Add(block);
        }
    }

    private void CreateCoinBombHint(TelreVo.Block block, int bombRank, bool ignoreSelected){
        if (block.hintGroup == null)
        {
            var coinHint = ObjectPool.Instance.SpawnObject(coinBomb.gameObject, block.Position + Vector3.forward * -50.0f, block.cachedTransform);
            coinHint.SetActive(true);
            coinHint.transform.localScale = Vector3.one;

            // Only the touched block's hint is moved, by PopHeight upward and 55 units right.
            // RefreshBlockHint skips this through ignoreSelected.
            if (!ignoreSelected && block == this.touchBlock)
            {
                coinHint.transform.localPosition += Vector3.up * PopHeight + Vector3.right * 55.0f;
            }

            block.hintGroup = coinHint;
            this.blockCoins.Add(block);

            int idx = 0;
            // Children of the prefab are taken one per rank. Only the child at index bombRank
            // stays active, and at most the first five children are changed. For example, rank 2
            // activates child 2 and hides children 0, 1, 3 and 4.
            foreach( Transform child in coinHint.transform ){
                child.gameObject.SetActive(idx == bombRank);
                idx++;

                if(idx >= 5){
                    break;
                }
            }
        }
    }

    public void UpdateBlockHint(List<TelreVo.Group> groups)
    {
        for (int i = 0; i < groups.Count; ++i)
        {
            this.UpdateBlockHint(groups[i]);
        }
    }

    public void ClearAllHints()
    {
        if (this.blockCoins == null)
        {
            return;
        }

        // Removing index 0 on each pass drains the list. Null blocks and blocks without a hint are
        // dropped without a pool release.
        while (this.blockCoins.Count > 0)
        {
            var block = this.blockCoins[0];

            if (block != null && block.hintGroup != null)
            {
                ObjectPool.Instance.ReleaseObject(block.hintGroup);
                block.hintGroup = null;
            }

            this.blockCoins.RemoveAt(0);
        }
    }

    private void Commit()
    {
        if (this.blockCoins == null)
        {
            return;
        }

        while (this.blockCoins.Count > 0)
        {
            var block = this.blockCoins[0];

            if (block != null && block.hintGroup != null)
            {
                // Hints on locked slots stay on the block, pulled back to x and y zero while z is
                // kept. They leave blockCoins here, so ClearAllHints no longer releases them.
                if(!block.Slot.isLocked){
                    ObjectPool.Instance.ReleaseObject(block.hintGroup);
                    block.hintGroup = null;
                } else{
                    var offset = block.hintGroup.transform.localPosition;
                    offset.x = offset.y = 0;
                    block.hintGroup.transform.localPosition = offset;
                }             
            }

            this.blockCoins.RemoveAt(0);
        }
    }

    public void SetCount(int blockcount, int subcount)
    {
        // The sum is compared, so 3+1 after 2+2 counts as unchanged at 4 and the running pop keeps
        // going.
        if (count == blockcount + subcount)
        {
            return;
        }

        this.timer = 0;
        this.textCount.gameObject.SetActive(blockcount + subcount > 0);
        this.count = blockcount + subcount;

        this.textCount.SetText(count.ToString());
    }
}
