/*
 * Spawns event currency items, picking a prefab from Resources by visual type, and launches each
 * one with a physics velocity toward a target transform. It uses the same shared tuning and
 * alternating-spread pattern as the coin class. On arrival an item credits candy only for the
 * CANDY visual, spawns a star burst, bounces the target if it has an Animation, and fires sounds;
 * a repeated pickup sound also plays from launch. The static durations, delays and launch speeds
 * are shared by all items, and ResetElementPhysics resets all of them except the launch speeds.
 */
using TelreVo;
using TelreVo.Game.Shared;
using System.Collections;
using UnityEngine;

/// <summary>
/// Class for controlling particles that fly toward the target. Based on UIFlyingCoin
/// </summary>
public class UIFlyingEventCurrency : UIStageElement
{
    public const float ElementDefaultTravelDuration = 0.5f;
    public const float ElementDefaultPhysicsDurationMin = 0.3f;
    public const float ElementDefaultPhysicsDurationMax = 0.5f;

    public UITextMeshShadow Amount;

    public static float ElementTravelDuration = ElementDefaultTravelDuration;
    public static float ElementPhysicsDurationMin = ElementDefaultPhysicsDurationMin;
    public static float ElementPhysicsDurationMax = ElementDefaultPhysicsDurationMax;

    public static float ElementPhysicsDelayMin = 0f;
    public static float ElementPhysicsDelayMax = 0f;

    /// <summary>
    /// Vertical launch speed range, read with the float Random.Range, which includes both ends.
    /// </summary>
    public static float ElementLaunchSpeedYMin = 666;
    public static float ElementLaunchSpeedYMax = 1000;

    public static void ResetElementPhysics()
    {
        ElementTravelDuration = ElementDefaultTravelDuration;
        ElementPhysicsDurationMin = ElementDefaultPhysicsDurationMin;
        ElementPhysicsDurationMax = ElementDefaultPhysicsDurationMax;
        ElementPhysicsDelayMin = ElementPhysicsDelayMax = 0f;
    }

    private static float RollPhysicsDuration()
    {
        return Stage.Current.Rand.RangeFloat(ElementPhysicsDurationMin, ElementPhysicsDurationMax);
    }

    private static float RollPhysicsDelay()
    {
        return Stage.Current.Rand.RangeFloat(ElementPhysicsDelayMin, ElementPhysicsDelayMax);
    }

    public static void CreateElements(Vector3 spawnPos, int elementDelta, float spinSpeed, Transform target, eFlyingEventCurrencyVisual visual, string spawnAudioClip = null)
    {
        if (elementDelta == 0)
        {
            return;
        }

        // A single prefab load serves the whole batch.
        GameObject ob_flyingitem = GetElementVisual(visual);
        for (int i = 0; i < elementDelta; i++)
        {
            var obj = Stage.Current.AddElement(ob_flyingitem, spawnPos) as UIFlyingEventCurrency;
            obj.OnCreate(i, RollPhysicsDuration(), ElementTravelDuration, RollPhysicsDelay(), 1, elementDelta, spinSpeed, target, visual, spawnAudioClip);
        }
    }

    public override void Initialize(params object[] args)
    {
        base.Initialize(args);
        PersistOnStageDone = false;
        AutoRemoveByTick = false;    // false because we set removalEvent ourselves
    }

    private static GameObject GetElementVisual(eFlyingEventCurrencyVisual visual)
    {
        // Any visual not listed below falls back to the coin prefab.
        string tmp_prefab_name = "UI/Stage/Flying_COIN";
        switch(visual)
        {
        case eFlyingEventCurrencyVisual.CANDY:          tmp_prefab_name = "UI/Stage/Flying_CANDY";          break;
        case eFlyingEventCurrencyVisual.CANDY_TICKET: tmp_prefab_name = "UI/Stage/Flying_CANDY_TICKET";    break;
        }

        return Resources.Load(tmp_prefab_name) as GameObject;
    }

    protected void OnCreate(int xInput, float phyDuration, float duration, float delay, int elementDelta, int totalElement, float spinSpeed, Transform target, eFlyingEventCurrencyVisual visual, string spawnAudioClip = null)
    {
        Vector3 endPos = target.position;
        // The target's x and y are used, with z forced to -200.
        endPos.z = -200;
        
        int randomRangeX = 666;

        float velocity_x = 0;

        // With only one item, the spread formula gives index 0 no sideways speed, so it gets a
        // random kick of -500 to 499 instead.
        if(totalElement > 1)
        {
            velocity_x = xInput * ((xInput % 2 - 0.5f) * 2f / totalElement) * randomRangeX + Random.Range(-50, 50);
        }
        else
        {
            velocity_x = Random.Range(-500, 500);
        }
        float velocity_y = Random.Range(ElementLaunchSpeedYMin, ElementLaunchSpeedYMax);

        // E.g. a spinSpeed of 400 becomes a value from 300 to 500.
        spinSpeed = Random.Range(spinSpeed * 0.75f, spinSpeed * 1.25f);

        if (!string.IsNullOrEmpty(spawnAudioClip))
        {
            // The spawn sound plays once per item at creation.
            AudioUtils.FireCustomEvent(spawnAudioClip);
        }

        Play(Vector3.up * velocity_y + Vector3.right * velocity_x
                , endPos
                , 3f
                , phyDuration
                , duration, delay
                , spinSpeed
                , delegate
                {
                    // Only CANDY adds to the stage logic; CANDY_TICKET and other visuals are only
                    // shown.
                    if (visual == eFlyingEventCurrencyVisual.CANDY)
                    {
                        Stage.Current.Logic.AddCandy(elementDelta);
                    }
                    ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, transform.position);
                    // The bounce plays only if the target has an Animation component.
                    if (target.animation)
                    {
                        target.animation.Play("UIBounceScale");
                    }
                    AudioUtils.FireCustomEvent("GachaInstallmentCoin");
                    AudioUtils.FireCustomEvent("GachaInstallmentBounce");
                });
        // CreateElements passes 1 here, so each item plays two CoinGet sounds and then
        // CoinGetTail.
        PlayElementAudio(elementDelta);
    }

    /// <summary>
    /// Play CoinGet sound at delay when each coin is collected
    /// </summary>
    /// <param name="repeatCount"></param>
    private void PlayElementAudio(int repeatCount)
    {
        if (repeatCount <= 0)
        {
            return;
        }

        // Special case : repeatCount =1 is not enough
        if (repeatCount == 1)
        {
            repeatCount++;
        }

        // Max 0.5 second
        repeatCount = Mathf.Min(repeatCount, 5);

        // Unity cannot start a coroutine on an inactive object, so no sound plays in that case.
        if (gameObject.activeSelf == true)
        {
            StartCoroutine(PlayRepeatAudio(repeatCount));
        }
    }

    IEnumerator PlayRepeatAudio(int repeatCount)
    {
        while (repeatCount > 0)
        {
            repeatCount--;

            AudioUtils.FireCustomEvent("CoinGet");

            yield return new WaitForSeconds(0.1f);
        }
        AudioUtils.FireCustomEvent("CoinGetTail");
    }

}
