/*
 * Pulls a block into this pocket and animates it in, while the pocket itself follows a target
 * transform. Set adopts the block and records its starting position and scale. Each Tick then
 * moves the pocket and lerps the block toward the pocket's origin and unit scale over 0.25
 * seconds.
 */
using TelreVo;
using UnityEngine;

public class FXMonsterPocket : MonoBehaviour {

    const float Duration = 0.25f;

    Vector3 StartOffset;
    public Transform FollowTarget;
    Vector3 StartLocalPosition;
    Vector3 StartScale;
    Vector3 TargetScale;

    float Timer;

    Transform Child;

    void Awake() {
        StartOffset = transform.localPosition;
    }

    public void Tick(float dt) {
        transform.position = FollowTarget.position + StartOffset;

        if (Child != null) {
            Timer += dt;

            // For example, after 0.1 s the factor is 0.4. It clamps to 1 at 0.25 s, and from then
            // on the block is no longer driven.
            float factor = Mathf.Clamp01(Timer / Duration);

            Child.localPosition = Vector3.Lerp(StartLocalPosition, Vector3.zero, factor);
            Child.SetLossyScale(Vector3.Lerp(StartScale, TargetScale, factor));
            
            if (factor >= 1f) {
                Child = null;
            }
        }
    }

    public void Clear() {
        Child = null;
    }

    public void Set(Block block) {
        TargetScale = Vector3.one;

        block.cachedTransform.parent = transform;
        Vector3 newPosition = block.cachedTransform.position;
        newPosition.z = transform.position.z;
        block.cachedTransform.position = newPosition;

        StartScale = block.cachedTransform.lossyScale;
        Timer = 0f;
        StartLocalPosition = block.cachedTransform.localPosition;

        Child = block.cachedTransform;
    }

}
