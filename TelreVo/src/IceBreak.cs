/*
 * Resets and launches the shards of a breaking-ice effect each time the object is enabled.
 * SetColor tints the shards and the particles together.
 */
using UnityEngine;

public class IceBreak : MonoBehaviour {

    public Rigidbody2D[] rigidbodies;
    public SpriteRenderer[] sprites;
    public ParticleSystem[] ps;
    public float gravityMin;
    public float gravityMax;
    public float velocityMultiplier;
    public float angularVelocity;
    public float upVelocity;
    
    void OnEnable () {
        // The sprites array must have at least as many entries as rigidbodies, since the two are
        // paired by index.
        for (int i = 0; i < rigidbodies.Length; i++) {
            sprites[i].transform.localScale = Vector3.one;
            rigidbodies[i].transform.localPosition = -sprites[i].sprite.bounds.center;
            rigidbodies[i].transform.localRotation = Quaternion.identity;
            rigidbodies[i].gravityScale = Random.Range(gravityMin, gravityMax);
            // For example, a bounds center of (0.5, 0.2) with a random factor of 2 and upVelocity
            // 1 gives a velocity of (-1, 0.6).
            rigidbodies[i].velocity = (-sprites[i].sprite.bounds.center * Random.Range(1f, velocityMultiplier) + Vector3.up * upVelocity);
            rigidbodies[i].angularVelocity = Random.Range(-angularVelocity, angularVelocity);
        }
	}

    public void SetColor(Color c) {

        // Shards
        for (int i = 0; i < sprites.Length; i++) {
            sprites[i].color = c;
        }

        // Particles
        for (int i = 0; i < ps.Length; i++) {
            ps[i].startColor = c;
        }
    }
}
