/*
 * Shows each stage wave as one row of monster portraits, then animates them one at a time. Each
 * living monster hops up and settles back where it started, and each defeated one is launched,
 * spun upside down and dropped out of the panel. OnPreShow builds the grid and a parallel list of
 * defeat flags, and OnShow starts the first item. Update moves the current item each frame and,
 * once it crosses its bound, picks up the next through DropMonster and GetNextMonster.
 * currentIndex walks the grid and the flag list together, so both must stay in the same order.
 */
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;

/// <summary>
/// Class for handling monster defeated enemy wave panel.
/// </summary>
public class UIEnemyDefeated : UIPanel
{
    public UICharacterCollection monsterList; // to derive enemy list
    /// <summary>
    /// Upward launch speed in units per second; gravity below subtracts 2000 from the speed each
    /// second.
    /// </summary>
    private float initSpeed = 800f;
    private float gravity = 2000f;
    
    /// <summary>
    /// Holds one entry per grid item, including blank padding items, which are always false, so an
    /// item's index in monsterList also indexes its flag.
    /// </summary>
    private List<bool> defeatedFlags = new List<bool>();
    private int currentIndex;
    private UnityEngine.Transform currentMonster;
    private float currentSpeed;
    private float currentRotation;
    private int maxMonsterCountPerWave;
    /// <summary>
    /// The y value at which the current item stops: its own start height when alive, or the bottom
    /// of the panel rect when defeated.
    /// </summary>
    private float boundY;
    private bool currentMonsterDefeated;

    public override void OnPreShow()
    {
        base.OnPreShow();

        // The row width is the largest wave; e.g. waves of 3 and 5 monsters give 5 per line, so
        // the first row gets 3 portraits plus 2 blanks and 10 items and 10 flags are added.
        maxMonsterCountPerWave = 0;
        foreach (MonsterWave wave in Stage.Current.MonsterWaves)
        {
            int count = wave.Monsters.Count;
            if (count > maxMonsterCountPerWave)
            {
                maxMonsterCountPerWave = count;
            }
        }

        monsterList.noOfItemPerLine = maxMonsterCountPerWave;

        // Set up flags before populate the monster list
        defeatedFlags.Clear();
        foreach (MonsterWave wave in Stage.Current.MonsterWaves)
        {
            int i = 0;
            for (i = 0; i < wave.Monsters.Count; ++i)
            {
                StageMonster sm = wave.Monsters[i];
                UnityEngine.GameObject newItem = monsterList.Append();
                UICharacterCollection_Item cci = newItem.GetComponent<UICharacterCollection_Item>();
                cci.Set(sm.characterId, sm.level, sm.skillLevel);
                defeatedFlags.Add(sm.IsDead);
            }
            // fill up the rest of the line with blank
            for (; i < maxMonsterCountPerWave; ++i)
            {
                UnityEngine.GameObject newItem = monsterList.Append();
                UICharacterCollection_Item cci = newItem.GetComponent<UICharacterCollection_Item>();
                cci.Set(eCharacterId.NULL, 0, 0);
                defeatedFlags.Add(false);
            }
        }
    }

    public override void OnShow()
    {
        currentIndex = 0;
        DropMonster();
    }
    
    private UICharacterCollection_Item GetNextMonster()
    {
        UICharacterCollection_Item ret = null;

        while (true)
        {
            UICharacterCollection_Item cci = monsterList.GetCharacterByIndex(currentIndex);
            if (cci == null)
            {
                // A null item marks the end of the grid; ret stays null so DropMonster reports
                // that nothing is left.
                break;
            }
            // The flag is read before the index advances, and blank items are skipped by
            // continuing the loop.
            currentMonsterDefeated = defeatedFlags[currentIndex];
            ++currentIndex;
            
            if (cci.id != eCharacterId.NULL)
            {
                ret = cci;
                currentSpeed = initSpeed;
                currentRotation = 0;

                if (currentMonsterDefeated)
                {
                    boundY = GetRect().yMin;
                }
                else
                {
                    // Living monsters launch at half speed (400) and stop on returning to their
                    // start y; with gravity 2000 that hop lasts about 0.4 seconds.
                    currentSpeed = initSpeed * 0.5F;
                    boundY = cci.transform.position.y;
                }
                break;
            }
        }
        return ret;
    }

    private bool DropMonster()
    {
        // Find the monster
        currentMonster = null;

        UICharacterCollection_Item cci = GetNextMonster();
        if(cci != null)
        {
            currentMonster = cci.transform;
            UnityEngine.Vector3 lpos = currentMonster.localPosition;
            // Offsets the item 2 units along local z before it starts moving.
            lpos.z -= 2;
            currentMonster.localPosition = lpos;
        }
        else
        {
            return false;
        }
        return true;
    }

    private void Update()
    {
        if(currentMonster == null)
        {
            return;
        }
        UnityEngine.Transform moveTransform = currentMonster.transform;

        // move the character
        UnityEngine.Vector3 pos = moveTransform.position;
        // Speed is updated first, then position from the new speed; the speed turns negative after
        // initSpeed/gravity seconds, which is 0.4 s for a defeated launch.
        currentSpeed += -gravity * UnityEngine.Time.deltaTime;
        float newX = pos.y;
        newX += currentSpeed * UnityEngine.Time.deltaTime;
        moveTransform.position = new UnityEngine.Vector3(pos.x, newX, pos.z);

        // rotate the character
        if(currentMonsterDefeated)
        {
            // Spins 180 degrees per second, held at 180, so a defeated monster ends up upside down
            // after one second.
            currentRotation += 180.0f * UnityEngine.Time.deltaTime;
            if(currentRotation >= 180)
            {
                currentRotation = 180;
            }
            moveTransform.localRotation = UnityEngine.Quaternion.Euler(0, 0, currentRotation);
        }

        // check boundary
        if (newX <= boundY)
        {
            if(currentMonsterDefeated)
            {
                // Defeated items are hidden on leaving the panel, while living ones stay visible
                // where they land. The next item then starts; when none remain, currentMonster is
                // null and Update does nothing.
                currentMonster.gameObject.SetActive(false);
            }
            if (!DropMonster())
            {
            }
        }

    }
}
