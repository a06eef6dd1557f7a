/*
 * Spawns coin visuals as stage elements loaded from Resources and animates them to the coin
 * counter or to another point. Create moves one visual along a fixed waypoint path. The other
 * factories launch coins with a physics velocity through the base Play overloads, and their
 * arrival callbacks usually call Stage.Current.Logic.AddCoins and spawn a star burst, unless a
 * factory asks for display only. The static duration and delay ranges are shared by every coin and
 * stay changed until ResetCoinPhysics restores the defaults. GetCoinVisual and DistributeCoin help
 * split an amount into coin denominations.
 */
using TelreVo;
using TelreVo.Game.Shared;
using System.Collections;
using UnityEngine;

/// <summary>
/// Class for controlling particles that fly toward the vacuum.
/// </summary>
public class UIFlyingCoin : UIStageElement
{
    public const float CoinDefaultTravelDuration = 0.5f;
    public const float CoinDefaultPhysicsDurationMin = 0.3f;
    public const float CoinDefaultPhysicsDurationMax = 0.5f;

    public UITextMeshShadow Amount;

    /// <summary>
    /// Waypoint offsets from the start for visuals other than COIN and COIN_DRAG; the last offset
    /// is also where those visuals burst into single coins.
    /// </summary>
    private static readonly Vector3[] flightPath =
    {
        new Vector3(-10, 150, 0),
        new Vector3(-25, 100, 0),
        new Vector3(-50, 100, 0)
    };

    /// <summary>
    /// Waypoint offsets for COIN and COIN_DRAG, rising straight up before heading to the target.
    /// </summary>
    private static readonly Vector3[] flightPathUp =
    {
        new Vector3(0, 100, 0),
        new Vector3(0, 90, 0),
        new Vector3(0, 50, 0)
    };
    /// <summary>
    /// Shared tuning read by the factories below; a change affects all later coins until
    /// ResetCoinPhysics runs.
    /// </summary>
    public static float CoinTravelDuration = CoinDefaultTravelDuration;
    public static float CoinPhysicsDurationMin = CoinDefaultPhysicsDurationMin;
    public static float CoinPhysicsDurationMax = CoinDefaultPhysicsDurationMax;

    public static float CoinPhysicsDelayMin = 0f;
    public static float CoinPhysicsDelayMax = 0f;

    public static void ResetCoinPhysics()
    {
        CoinTravelDuration = CoinDefaultTravelDuration;
        CoinPhysicsDurationMin = CoinDefaultPhysicsDurationMin;
        CoinPhysicsDurationMax = CoinDefaultPhysicsDurationMax;
        CoinPhysicsDelayMin = CoinPhysicsDelayMax = 0f;
    }

    /// <summary>
    /// Uses the stage's random generator, while launch velocities below use UnityEngine.Random.
    /// </summary>
    private static float RollPhysicsDuration()
    {
        return Stage.Current.Rand.RangeFloat(CoinPhysicsDurationMin, CoinPhysicsDurationMax);
    }
    private static float RollPhysicsDelay()
    {
        return Stage.Current.Rand.RangeFloat(CoinPhysicsDelayMin, CoinPhysicsDelayMax);
    }

    public static UIFlyingCoin Create(Vector3 spawnPos, Vector3 from, Vector3 to, float duration, float delay, int coinDelta, eFlyingCoinVisual visual_type = eFlyingCoinVisual.NULL)
    {
        if( visual_type == eFlyingCoinVisual.NULL ) 
        {
            // E.g. an amount of 1 gives COIN, which loads the prefab UI/Stage/Flying_COIN.
            visual_type = GetCoinVisual(coinDelta);
        }

        // The prefab path is built from the visual's enum name.
        GameObject ob_flyingitem = Resources.Load("UI/Stage/Flying_" + visual_type.ToString()) as GameObject;
        var obj = Stage.Current.AddElement(ob_flyingitem, spawnPos) as UIFlyingCoin;
        obj.OnCreate(from, to, duration, delay , coinDelta, visual_type);
        return obj;
    }

    public static void CreateCoinFountain(Vector3 spawnPos, float xRange, float yMin, float yMax, int coinDelta, float sprayDuration, float physDuration = 1f)
    {
        if (coinDelta == 0)
        {
            return;
        }

        GameObject ob_flyingitem = Resources.Load("UI/Stage/Flying_COIN") as GameObject;
        // A zero or negative count spawns nothing.
        for (int i = 0; i < coinDelta; i++)
        {
            // Each coin gets its own launch velocity within the given ranges and a start offset of
            // up to 100 units in the x-y plane.
            float velocity_x = Random.Range(-xRange, xRange);
            float velocity_y = Random.Range(yMin, yMax);
            Vector3 randomPosition = Random.insideUnitSphere * 100;
            randomPosition.z = 0;
            var obj = Stage.Current.AddElement(ob_flyingitem, spawnPos) as UIFlyingCoin;
            // Launch delays are staggered across the spray, so 4 coins over 1 second start at 0,
            // 0.25, 0.5 and 0.75 s. physDuration is the physics phase and CoinTravelDuration the
            // flight to the label; each coin credits 1.
            obj.OnCreate(spawnPos + randomPosition, Vector3.up * velocity_y + Vector3.right * velocity_x, physDuration, CoinTravelDuration, ((float)i / (float)coinDelta) * sprayDuration, 1, coinDelta);
        }
    }

    public static void CreateCoins(Vector3 spawnPos, int coinDelta, bool flyToCoinLabel = true)
    {
        if (coinDelta == 0)
        {
            return;
        }

        GameObject ob_flyingitem = Resources.Load("UI/Stage/Flying_COIN") as GameObject;
        for (int i = 0; i < coinDelta; i++)
        {
            var obj = Stage.Current.AddElement(ob_flyingitem, spawnPos) as UIFlyingCoin;

            // Without flying to the label, coins only pop up and burst, and credit nothing.
            if (flyToCoinLabel == true)
                obj.OnCreate(i, RollPhysicsDuration(), CoinTravelDuration, RollPhysicsDelay(), 1, coinDelta);
            else
                obj.OnCreateNoFlyOff(i, RollPhysicsDuration(), CoinTravelDuration, RollPhysicsDelay(), 1, coinDelta);
        }
    }

    public static void CreateCoin(Vector3 spawnPos, int coinDelta)
    {
        GameObject ob_flyingitem = Resources.Load("UI/Stage/Flying_COIN") as GameObject;
        var obj = Stage.Current.AddElement(ob_flyingitem, spawnPos) as UIFlyingCoin;
        // One coin carries the whole amount; index 0 gives it no spread-based sideways speed.
        obj.OnCreate(0, RollPhysicsDuration(), CoinTravelDuration, RollPhysicsDelay(), coinDelta, coinDelta);
    }

    public static void CreateCoinsFlyingToPos(Vector3 vecFrom, Vector3 vecTo, int numCoins, bool animateOnly = false)
    {
        if (numCoins == 0)
        {
            return;
        }

        GameObject ob_flyingitem = Resources.Load("UI/Stage/Flying_COIN") as GameObject;
        for (int i = 0; i < numCoins; i++)
        {
            var obj = Stage.Current.AddElement(ob_flyingitem, vecFrom) as UIFlyingCoin;

            // These coins start with no delay, and animateOnly makes them purely visual.
            obj.OnCreateFlyingToPos(i, RollPhysicsDuration(), CoinTravelDuration, 0, 1, numCoins, vecTo, animateOnly);
        }
    }

    public override void Initialize(params object[] args)
    {
        base.Initialize(args);
        // Coin elements are not kept once the stage is done.
        PersistOnStageDone = false;
        AutoRemoveByTick = false;    // false because we set removalEvent ourselves
    }

    protected void OnCreate(Vector3 from, Vector3 to, float duration, float delay, int coinDelta, eFlyingCoinVisual visual)
    {
        Vector3 last_position = Hud.Instance.coinsLabel.transform.position;
        Vector3[] new_flightPath = null;

        // COIN and COIN_DRAG credit the whole amount on arrival. Larger visuals instead burst into
        // coinDelta single coins at their last waypoint, and those coins do the crediting.
        if (visual == eFlyingCoinVisual.COIN || visual == eFlyingCoinVisual.COIN_DRAG)
        {
            new_flightPath = new[] { from, from + flightPathUp[0], from + flightPathUp[1], from + flightPathUp[2], to };

            Play(new_flightPath
                    , EasingType.Linear
                    , false, false
                    , duration, delay
                    , delegate
                    {
                        Stage.Current.Logic.AddCoins(coinDelta);
                    }
                    , delegate
                    {
                    });

            PlayCoinAudio(coinDelta);
        }
        else
        {
            last_position = from + flightPath[flightPath.Length - 1];
            new_flightPath = new[] {from, from + flightPath[0], from + flightPath[1], from + flightPath[2], to };

            Play(new_flightPath
                    , EasingType.Linear
                    , false, false
                    , duration * 3f / 4f 
                    , delay * 3f / 4f
                    , delegate
                    {
                        CreateCoins(last_position, coinDelta);
                        ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, last_position);
                    }
                    , null);

            PlayCoinAudio(coinDelta);
        }
    }

    protected void OnCreate(int xInput, float phyDuration, float duration, float delay, int coinDelta, int totalCoin)
    {
        Vector3 endPos = Hud.Instance.coinsLabel.transform.position;

        int randomRangeX = 666;
        int randomRangeYMin = 100;
        int randomRangeYMax = 500;

        // (xInput % 2 - 0.5f) * 2 is +1 for odd and -1 for even indices, so coins alternate sides
        // and spread wider with their index. With 4 coins, index 0 gets 0, index 2 gets -333 and
        // index 3 about +500, each plus jitter of -50 to 49 from the integer Random.Range.
        float velocity_x = xInput * ((xInput % 2 - 0.5f) * 2f / totalCoin) * randomRangeX + Random.Range(-50, 50);
        // The integer overload excludes the upper bound, giving 100 to 499.
        float velocity_y = Random.Range(randomRangeYMin, randomRangeYMax);
        
        Play(	  Vector3.up * velocity_y + Vector3.right * velocity_x
				, endPos
				, phyDuration
				, duration, delay
                , delegate
                {
                    Stage.Current.Logic.AddCoins(coinDelta);
                    ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, transform.position);
                });
        
        PlayCoinAudio(coinDelta);        
    }

    protected void OnCreate(Vector3 spawnPos, Vector3 velocity, float phyDuration, float duration, float delay, int coinDelta, int totalCoin)
    {
        Vector3 endPos = Hud.Instance.coinsLabel.transform.position;

        Play(velocity
                , endPos
                , phyDuration
                , duration, delay
                , delegate
                {
                    Stage.Current.Logic.AddCoins(coinDelta);
                    ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, transform.position);
                });
        
        // A fountain coin plays a single sound timed to its own launch delay rather than the
        // repeated coin sound.
        PlayCoinFountainAudio(delay);
    }

    protected void OnCreateNoFlyOff(int xInput, float phyDuration, float duration, float delay, int coinDelta, int totalCoin)
    {
        int randomRangeX = 666;
        // These coins launch higher (1000 to 1999) than the ones that fly to the label.
        int randomRangeYMin = 1000;
        int randomRangeYMax = 2000;

        float velocity_x = xInput * ((xInput % 2 - 0.5f) * 2f / totalCoin) * randomRangeX + Random.Range(-50, 50);
        float velocity_y = Random.Range(randomRangeYMin, randomRangeYMax);

        Play(Vector3.up * velocity_y + Vector3.right * velocity_x
                , phyDuration
                , duration, delay
                , delegate
                {
                    ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, transform.position);
                });

        PlayCoinAudio(coinDelta);
    }

    protected void OnCreateFlyingToPos(int xInput, float phyDuration, float duration, float delay, int coinDelta, int totalCoin
        , Vector3 vecTo, bool animateOnly = false)
    {
        Vector3 endPos = vecTo;

        int randomRangeX = 666;
        int randomRangeYMin = 1000;
        int randomRangeYMax = 2000;

        float velocity_x = xInput * ((xInput % 2 - 0.5f) * 2f / totalCoin) * randomRangeX + Random.Range(-50, 50);
        float velocity_y = Random.Range(randomRangeYMin, randomRangeYMax);

        Play(Vector3.up * velocity_y + Vector3.right * velocity_x
                , endPos
                , phyDuration
                , duration, delay
                , delegate
                {
                    // With animateOnly nothing is credited, but the burst still spawns at the
                    // target.
                    if (animateOnly == false)
                    {
                        Stage.Current.Logic.AddCoins(coinDelta);
                    }
                    ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, endPos);
                });

        PlayCoinAudio(coinDelta);
    }

    /// <summary>
    /// Play Coin fall sound when Fountain is created
    /// </summary>
    public void PlayCoinFountainAudio(float delay)
    {
        // Unity cannot start a coroutine on an inactive object, so no sound plays in that case.
        if( gameObject.activeSelf == true )
        {
            StartCoroutine(PlayCoinFountainAudioCR(delay));
        }
    }

    IEnumerator PlayCoinFountainAudioCR(float delay)
    {
        // Just wait
        while(delay > 0f)
        {
            delay -= Time.deltaTime;
            yield return null;
        }

        AudioUtils.FireCustomEvent("CoinGet");
    }

    /// <summary>
    /// Play CoinGet sound at delay when each coin is collected
    /// </summary>
    /// <param name="repeatCount"></param>
    private void PlayCoinAudio(int repeatCount)
    {
        if( repeatCount <= 0 )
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

        // E.g. 1 plays two CoinGet sounds and 12 is capped at 5; they play 0.1 s apart and are
        // followed by one CoinGetTail.
        if( gameObject.activeSelf == true )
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

    /// <summary>
    /// Big coin will be launched when coinDelta is higher than certain amount.
    /// </summary>
    /// <param name="amt"></param>
    /// <returns></returns>
    public static eFlyingCoinVisual GetCoinVisual(int amt)
    {
        // Tiers are checked in order, so each one covers amounts from the previous bound up to its
        // own. With a big-coin amount B, amounts 2 to B-1 give DOUBLE_COIN and B to 2B-1 give
        // BIG_COIN. Three bag amounts or more give TRIPLE_COIN_BAG.
        if(amt < 2)
        {
            return eFlyingCoinVisual.COIN;
        }
        else if(amt < GameDefinitions.DEF_COIN_BIG_COIN_AMT)
        {
            return eFlyingCoinVisual.DOUBLE_COIN;
        }
        else if( amt < GameDefinitions.DEF_COIN_BIG_COIN_AMT * 2 )
        {
            return eFlyingCoinVisual.BIG_COIN;
        }
        else if( amt < GameDefinitions.DEF_COIN_BAG_COIN_AMT )
        {
            return eFlyingCoinVisual.DOUBLE_BIG_COIN;
        }
        else if( amt < GameDefinitions.DEF_COIN_BAG_COIN_AMT * 2 )
        {
            return eFlyingCoinVisual.COIN_BAG;
        }
        else if( amt < GameDefinitions.DEF_COIN_BAG_COIN_AMT * 3 )
        {
            return eFlyingCoinVisual.DOUBLE_COIN_BAG;
        }
        return eFlyingCoinVisual.TRIPLE_COIN_BAG;
    }

    /// <summary>
    /// Distribute the amount evenly over the array except the last element
    /// Last element always receive smallest remainder
    /// </summary>
    /// <param name="amt"></param>
    /// <param name="distributed_values"></param>
    public static void DistributeCoin(int amt, int[] distributed_values)
    {
        // Amounts up to the array length give 1 to each of the first amt slots and 0 to the rest,
        // so 3 over 5 slots gives 1,1,1,0,0. Every branch moves value from amt into the array, so
        // the entries sum to the amount.
        if( amt <= distributed_values.Length )
        {
            for( int ii = 0; ii < amt; ++ii)
            {
                distributed_values[ii] = 1;
            }

            for(int jj = amt; jj < distributed_values.Length; ++jj )
            {
                distributed_values[jj] = 0;
            }
        }
        else
        {
            if(distributed_values.Length == 1)
            {
                // With two slots, all but 1 goes in the first, so 7 gives 6,1.
                distributed_values[0] = amt;
            }
            else if(distributed_values.Length == 2)
            {
                distributed_values[0] = amt - 1;
                distributed_values[1] = 1;
            }
            else
            {

                // With three or more slots every slot starts at 1, and the last slot is never
                // touched again, so it always ends at 1.
                for(int ii = 0; ii < distributed_values.Length; ++ii)
                {
                    distributed_values[ii] = 1;
                }

                amt -= distributed_values.Length;
                int start_index = 0;

                int bagValue = (int)GameDefinitions.DEF_COIN_BAG_COIN_AMT;

                // The very first bag should be fill up by "amt - bagValue"
                if(amt >= (bagValue - 1) )
                {
                    // The first slot becomes a whole bag; it already holds 1, so this costs
                    // bagValue - 1.
                    distributed_values[0] = bagValue;
                    amt -= (bagValue - 1);
                    start_index = 1;
                }

                int bigCoinValue = (int)GameDefinitions.DEF_COIN_BIG_COIN_AMT;

                // Give a big coin to each element until cannot
                for(int ii = start_index; ii < distributed_values.Length - 1; ++ii)
                {
                    // Each slot still holds 1 here, so upgrading it to a big coin costs
                    // bigCoinValue - 1; if that is not affordable, it gets a single extra coin
                    // while any are left.
                    if( amt >= (bigCoinValue - 1) )
                    {
                        distributed_values[ii] = bigCoinValue;
                        amt -= (bigCoinValue - 1);	
                    }
                    else if( amt > 0 )
                    {
                        distributed_values[ii] += 1;
                        amt -= 1;
                    }
                }

                // Give whole coin bags if the value can
                int num_of_coin_bag = amt / bagValue;

                if( num_of_coin_bag > 0 )
                {
                    amt -= num_of_coin_bag * bagValue;
                    // Whole bags are stacked on slot 0, even when it already holds a bag.
                    distributed_values[0] += num_of_coin_bag * bagValue;
                }

                // Loop the rest
                for(int ii = start_index; ii < distributed_values.Length - 1; ++ii)
                {
                    // This second pass adds full big-coin values on top of what each slot holds;
                    // unlike the first pass, it never adds single coins.
                    if( amt >= bigCoinValue )
                    {
                        distributed_values[ii] += bigCoinValue;
                        amt -= bigCoinValue;
                    }
                }

                // Whatever is left goes to start_index. If the big-coin value were 10 and the bag
                // value 50, 100 over 4 slots runs: 96 left after the ones, then 50,1,1,1 (47
                // left), then 50,10,10,1 (29 left), no whole bag, then 50,20,20,1 (9 left), and
                // finally 50,29,20,1.
                distributed_values[start_index] += amt;
            }
        }
    }
}
