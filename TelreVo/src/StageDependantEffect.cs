/*
 * Plays the particle effect when its event area is NULL or already available in the player's
 * progression, and otherwise hides its whole GameObject; without a player it does nothing.
 */
using TelreVo.Game.Shared;
using UnityEngine;

public class StageDependantEffect : MonoBehaviour {
    public eEventAreaId eventAreaId;
    public ParticleSystem vfx;

    void Start() {
        if (Player.Instance == null) {
            return;
        }

        if (eventAreaId == eEventAreaId.NULL || PlayerHelper.IsEventAreaAvailable(this.eventAreaId, Player.Instance.UserState.Progression)) {
            vfx.Play();
        } else {
            gameObject.SetActive(false);
        }
    }
}
