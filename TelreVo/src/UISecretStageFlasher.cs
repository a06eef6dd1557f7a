/*
 * Plays the secret stage banner. Play shows the object, picks the Japanese or English text texture
 * by current language, toggles the treasure group, and starts the particles and animation. IsDone
 * turns true once the animation stops.
 */
using UnityEngine;
using TelreVo.Game.Shared;

public class UISecretStageFlasher : MonoBehaviour
{
    public Animation animator;
    public ex3DSprite secretStageText;
    public exTextureInfo secretStageTextEn;
    public exTextureInfo secretStageTextJa;
    public ParticleSystem particleGroup;
    public GameObject treasureGroup;

    public bool IsDone
    {
        get { return !animator.isPlaying; }
    }

    void OnDisableEvent()
    {
        gameObject.SetActive(false);
    }

    public void Play(bool hasTreasure)
    {
        gameObject.SetActive(true);
        if (GameData.Instance.currentLanguage == eLanguages.ja)
        {
            secretStageText.textureInfo = secretStageTextJa;
        }
        else
        {
            secretStageText.textureInfo = secretStageTextEn;
        }

        treasureGroup.SetActive(hasTreasure);

        particleGroup.Play();
        animator.Play();
    }
}
