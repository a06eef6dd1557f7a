/*
 * Animates a floor sprite between off and on when a block is removed on this element's own hex
 * cell, and keeps a stage-wide count of floors that are on. Initialize adds the floor to the stage
 * total and subscribes to block removals. OnBlockRemoved reverses the animation direction and
 * starts a one-second delay, and Tick then drives the timer and the sprite's x scale. When the
 * animation settles at an end, Tick updates the on count, and reaching the total adds a gimmick
 * score and runs a circular detonation from the board centre.
 */
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;

public class StageSwitchFloor : StageElement
{
    public SpriteRenderer floor;

    private Transform cachedTransform;

    private Timer timer;
    private float direction;
    private float delayTimer;

    private bool toggle;
    private bool isActive;
    private bool isOn;

    public static StageSwitchFloor Create(Vector3 position, bool toggle, int state)
    {
        return (StageSwitchFloor)Stage.Current.AddElement(BlockPool.Instance.switchFloor, position, toggle, state);
    }

    public override void Initialize(params object[] args)
    {
        // Tick compares the on count against this total to detect the all-on moment.
        Stage.Current.TotalSwitchFloorCount++;

        base.Initialize(args);

        gameObject.SetActive(true);

        PersistOnStageDone = true;

        AutoRemoveByTick = false;

        toggle = (bool)args[0];

        var state = (int)args[1];

        // A negative state is clamped to 0 before it picks the floor colour.
        if(state < 0)
        {
            state = 0;
        }

        cachedTransform = floor.transform;

        floor.color = GameConfig.Instance.GetSwitchFloorColor(state);

        isActive = false;
        isOn = false;

        // Starting at -1 means the first hit flips it to +1, so the floor grows toward on.
        direction = -1;

        timer.Set(0.2f);

        UpdateFloorVisual(0);

        Stage.Current.Logic.BlockRemovedEvent += OnBlockRemoved;

        gameObject.SetActive(true);
    }

    public override void Shutdown()
    {
        Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;
    }

    public override bool Tick(float dt)
    {
        if (!isActive)
        {
            return false;
        }

        base.Tick(dt);

        delayTimer -= dt;

        // Each hit waits one second before the width starts to change.
        if (delayTimer  > 0)
        {
            return false;
        }

        delayTimer = 0;

        timer.Add(dt * direction);

        var t = timer.Normalized();

        UpdateFloorVisual(t);

        // The floor stays active only while t is strictly between 0 and 1.
        isActive = !(t == 0 || t == 1);

        if (!isActive && (t == 1) != isOn)
        {
            isOn = t == 1;

            var prev = Stage.Current.SwitchFloorOnCount;

            // The direction is +1 or -1, so the floor counts itself on or off.
            Stage.Current.SwitchFloorOnCount += (int)direction;

            // The prev check fires only on entering all-on; with a total of 3, 2→3 fires, but a
            // count already at 3 does not fire again.
            if (false == prev.Equals(Stage.Current.TotalSwitchFloorCount) && Stage.Current.SwitchFloorOnCount == Stage.Current.TotalSwitchFloorCount)
            {
                Stage.Current.AddGimmickScore(eGimmickId.GBS_SWITCH_FLOOR_00);

                ClearBoard();
            }

            Stage.Current.Logic.OnSwitchFloorChanged();
        }

        return false;
    }

    void OnBlockRemoved(Group group, Block block, DamageMetadata meta)
    {
        if (!gameObject.activeSelf) {
            return;
        }

        var blockHc = HexUtils.WorldToHex(block.Position);

        if (blockHc != Hc)
        {
            return;
        }

        isActive = true;

        // A hit during an animation sends the floor back the way it came.
        direction = -direction;

        delayTimer = 1;

        if (!toggle)
        {
            Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;
        }
    }

    private void UpdateFloorVisual(float t)
    {
        var a = cachedTransform.localScale;
        a.x = Mathf.Lerp(0, 1, t);
        cachedTransform.localScale = a;

        var onOrOff = t > 0;

        if (!floor.gameObject.activeSelf.Equals(onOrOff))
        {
            floor.gameObject.SetActive(onOrOff);
        }
    }

    private void ClearBoard()
    {
        var column = HexUtils.Columns / 2;
        // With 9 columns, column is 4 and radius is (int)(4.5+0.5) = 5; with 8 columns, radius is
        // (int)4.5 = 4.
        var row = HexUtils.NumRows(column) / 2;

        var slot = Stage.Current.Board.GetSlot(column, row);

        var detonator = new BombDetonator()
        {
            IgnoreCenterSlot = null == slot.block,
            radius = (int)(HexUtils.Columns / 2f + 0.5f),
            pattern = BlockDetonator.Pattern.Circle
        };

        detonator.Detonate(slot, 0);

        AudioUtils.FireCustomEvent("BombBuildup");
        BoardVfx.Instance.cameraShake.Shake(10.0f, 0.5f);
    }
}
