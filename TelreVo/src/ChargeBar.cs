/*
 * Shows a charge gauge floating beside a touched block and, when charging completes with a bomb
 * reward, a preview of that bomb. Initialize places and resets the gauge and SetValue feeds it.
 * ChargeComplete swaps in at most one pooled bomb, held in bombReward. Release returns that bomb
 * to the pool and hides the bar.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

public class ChargeBar : MonoBehaviour
{
    public HealthBar gauge;
    public Animation bombAnchor;

    private Block bombReward = null;

    public void Initialize(Block touch)
    {
        gameObject.SetActive(true);

        // The bar sits 150 units up, 85 units left and 50 units toward negative z from the block.
        transform.position = touch.Position + Vector3.up * 150f + Vector3.forward * -50f + Vector3.left * 85f;

        gauge.bar.width = 600f;
        gauge.Initialize(100.0f, false, 0.0f, eElementTypeId.NULL, touch.transform);
    }

    public void SetValue(float charge)
    {
        gauge.SetHealth(charge);
    }

    public void ChargeComplete(BlockId rewardId, BlockType rewardType)
    {
        // Any earlier preview is freed first, so each bar shows at most one bomb.
        if (bombReward != null)
        {
            BlockPool.Instance.Free(bombReward);
            bombReward = null;
        }

        // A reward that is not a bomb leaves the bar with no preview.
        if (!BombHelper.IsBomb(rewardType))
        {
            return;
        }
        
        bombReward = TelreVo.Stage.Current.Logic.CreateBomb(rewardType, rewardId);
        bombReward.transform.parent = bombAnchor.transform;
        bombReward.transform.localPosition = Vector3.zero;
        bombReward.transform.localScale = Vector3.one * 3f;

        bombAnchor.Play();
        ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, bombReward.Position);
    }

    public void Release()
    {
        if (bombReward != null)
        {
            // The bomb is detached from the anchor before it goes back to the pool.
            bombReward.transform.parent = null;
            BlockPool.Instance.Free(bombReward);
            bombReward = null;
        }

        gauge.SetHealth(0.0f);
        gameObject.SetActive(false);
    }
}
