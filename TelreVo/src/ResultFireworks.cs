/*
 * Runs a timed fireworks show. Enabling fires the Fireworks audio event. Update spawns pooled
 * fireworks and sparkles at random screen-scaled points until totalTime runs out, then deactivates
 * the object, and disabling stops the bus and plays the tail event.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResultFireworks : MonoBehaviour {
    public List<GameObject> fireworks;
    public GameObject sparkles;
    public float totalTime;
    private float fireworkTimer;
    private float sparkleTimer;

    void OnEnable()
    {
        AudioUtils.FireCustomEvent("Fireworks");
    }

    void OnDisable()
    {
        AudioUtils.StopBus("Fireworks");
        AudioUtils.FireCustomEvent("FireworksTail");
    }

    void Update()
    {
        if (totalTime <= 0)
        {
            gameObject.SetActive(false);
        }

        totalTime -= Time.deltaTime;
        // sparkleTimer only decreases on frames without a launch, and sparkles are only spawned on
        // launch frames.
        if (fireworkTimer <= 0)
        {
            // sparkles
            if (sparkleTimer <= 0)
            {
                sparkleTimer = 0.5f;
                Vector3 pos = Random.insideUnitSphere * Mathf.Max(Screen.width, Screen.height) / 4;
                pos.z = -51f;

                ObjectPool.Instance.SpawnObject(sparkles, pos);
            }

            // fireworks
            fireworkTimer = Random.Range(0f, 0.25f);

            // Fireworks scatter twice as far as sparkles: half rather than a quarter of the larger
            // screen side.
            Vector3 firePos = Random.insideUnitSphere * Mathf.Max(Screen.width, Screen.height) / 2;
            firePos.z = -51f;

            ObjectPool.Instance.SpawnObject(fireworks[Random.Range(0, fireworks.Count)], firePos);
        }
        else
        {
            fireworkTimer -= Time.deltaTime;
            sparkleTimer -= Time.deltaTime;
        }
    }
}
