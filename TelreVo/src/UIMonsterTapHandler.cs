/*
 * Forwards taps on this UI entity to its StageMonster target while input is enabled; OnDown
 * reports false either way.
 */
using TelreVo;
using UnityEngine;

public class UIMonsterTapHandler : UIEntity
{
    public StageMonster target;

    public override void Start()
    {
        base.Start();

        Bounds bounds = collider2D.bounds;
        bounds.SetMinMax(target.face.bounds.min, target.face.bounds.max);
    }

    public override bool OnDown(Vector2 pos)
    {
        if (InputManager.Instance.Enabled == false)
        {
            return false;
        }

        target.OnTouch();
        return false;
    }
}
