/*
 * Drives the battle banner that announces waves and monsters. It flashes the wave or last-wave
 * label for two seconds, shows the monster label with language-specific textures, and shows a
 * monster description inside a border sized to fit it. SetName stores portrait and newline-free
 * landscape versions of the description, then lays it out through OnOrientationChanged, which the
 * camera's orientation event also calls later. Update counts the flash timer down and hides the
 * wave label when it runs out.
 */
using System;
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;

/// <summary>
/// Class for controlling the floating enemy wave label pop over the battle screen.
/// </summary>
public class UIEnemyWaveLabel : MonoBehaviour
{
    public GameObject WarningTop;
    public GameObject WarningBottom;
    public ex3DSprite MonsterLabel;
    public Transform Anchor;
    public Transform NameAnchor;
    public UITextMeshShadow Name;
    public UITextMeshShadow Prefix;
    public UITextMeshShadow Level;
    public ex3DSprite Incoming;
    public ex3DSprite Last;
    public ex3DSprite Wave;
    public UIGraphicNumber Count;
    public UIGraphicNumber Total;
    public Animation WaveLabelAnimator;
    public exTextureInfo WaveEN;
    public exTextureInfo WaveJA;
    public exTextureInfo LastWaveEN;
    public exTextureInfo LastWaveJA;
    public exTextureInfo IncomingEN;
    public exTextureInfo IncomingJA;
    public GameObject descBorderPortrait;
    public GameObject descBorderLandscape;


    private string prefixTextLandscape = String.Empty;
    private string prefixTextPortrait = String.Empty;

    private static Vector3 BossNamePosition = new Vector3(0, -150, -100);
    private static Vector3 BossLabelPosition = new Vector3(0, 100, -100);

    private float WaveFlashTimer = 0;

    private void Start()
    {
        // Removing the handler before adding it keeps it from being registered twice on this
        // camera.
        FluidUICamera.GetFluidUICamera().onOrientationChange -= OnOrientationChanged;
        FluidUICamera.GetFluidUICamera().onOrientationChange += OnOrientationChanged;
    }

    private void OnOrientationChanged(DeviceOrientation ort)
    {
        // The description is laid out only while Prefix is shown, which is why SetName activates
        // Prefix before calling this.
        if (!Prefix.activeSelf())
        {
            return;
        }

        GameObject currentBorder = null;
        GameObject nextBorder = null;

        if (ort == DeviceOrientation.LandscapeLeft || ort == DeviceOrientation.LandscapeRight)
        {
            currentBorder = descBorderLandscape;
            nextBorder = descBorderPortrait;
            // Landscape shows the text with its line breaks removed and passes 1100; portrait
            // keeps the breaks and passes 800.
            Prefix.SetText(prefixTextLandscape, 1100, null);
        }
        else
        {
            currentBorder = descBorderPortrait;
            nextBorder = descBorderLandscape;
            Prefix.SetText(prefixTextPortrait, 800, null);
        }
        
        nextBorder.SetActive(false);
        currentBorder.SetActive(true);

        Vector3 _size = Prefix.GetSize();
        _size.y += 50;						// Additional margin for border
        // Dividing by the border's world scale turns the text height into the border's own units;
        // e.g. a 150-unit text plus the 50 margin, on a border scaled 2, gives a height of 100.
        _size.y /= currentBorder.transform.lossyScale.y;

        // Short texts still get a 100-high border; e.g. a 30-unit text at scale 1 gives 80, which
        // is raised to 100.
        if (_size.y < 100)
        {
            _size.y = 100;
        }
        currentBorder.GetComponent<ex3DSprite>().height = _size.y;
    }

    public void EnableWarning(bool enable)
    {
        WarningTop.SetActive(enable);
        WarningBottom.SetActive(enable);
    }

    private void SetupLanguage()
    {
        // Japanese picks the JA textures and every other language falls back to EN; MonsterLabel
        // is given the Incoming texture.
        if (GameData.Instance.currentLanguage == eLanguages.ja)
        {
            Wave.textureInfo = WaveJA;
            Last.textureInfo = LastWaveJA;
            MonsterLabel.textureInfo = IncomingJA;
        }
        else
        {
            Wave.textureInfo = WaveEN;
            Last.textureInfo = LastWaveEN;
            MonsterLabel.textureInfo = IncomingEN;
        }
    }

    public void ShowWaveLabel(int current, int total)
    {
        // Update counts this down and hides every wave part after 2 seconds.
        WaveFlashTimer = 2f;
        SetupLanguage();
        // The normal wave label is used for all but the final wave, and also when the stage has
        // only one wave: 2 of 3 or 1 of 1 shows Wave, while 3 of 3 shows Last. Count and Total
        // stay hidden in both branches.
        if (current < total || total == 1)
        {
            Last.gameObject.SetActive(false);
            // The Incoming sprite is shown only for non-Japanese text.
            if (GameData.Instance.currentLanguage != eLanguages.ja)
                Incoming.gameObject.SetActive(true);
            Wave.gameObject.SetActive(true);
            Count.SetActive(false);
            Total.SetActive(false);
        }
        else
        {
            Last.gameObject.SetActive(true);
            Incoming.gameObject.SetActive(false);
            // In Japanese, Last appears without the Wave sprite.
            if (GameData.Instance.currentLanguage != eLanguages.ja)
                Wave.gameObject.SetActive(true);
            Count.SetActive(false);
            Total.SetActive(false);
        }
        WaveLabelAnimator.Play(PlayMode.StopAll);
    }

    public void HideWaveLabel()
    {
        Incoming.gameObject.SetActive(false);
        Last.gameObject.SetActive(false);
        Wave.gameObject.SetActive(false);
        Count.SetActive(false);
        Total.SetActive(false);
    }

    public void SetName(eLocalizationId name, eLocalizationId prefix, int level, bool isBoss)
    {
        UnityEngine.DeviceOrientation currentOrt = FluidUICamera.GetFluidUICamera().currentOrientation;

        Prefix.SetActive(true);

        // The localized string is kept as the portrait text, and the loop below copies it without
        // '\n' characters for landscape, so "A\nB" becomes "AB".
        prefixTextPortrait = GameData.Instance.Localization.Get(prefix);
        prefixTextLandscape = String.Empty;

        for(int i = 0; i < prefixTextPortrait.Length; ++ i)
        {
            if (prefixTextPortrait[i] != '\n')
            {
                prefixTextLandscape += prefixTextPortrait[i];
            }
        }

        // Lays out the text and border for the current orientation right away, because the
        // orientation event fires only on a change.
        OnOrientationChanged(currentOrt);

        Prefix.animation.Play();
    }
    
    public void HideName()
    {
        // Once Prefix is hidden, orientation changes no longer lay out the description.
        Name.SetActive(false);
        Prefix.SetActive(false);
    }

    public void SetMonster()
    {
        SetupLanguage();
        MonsterLabel.gameObject.SetActive(true);
    }

    public void SetBoss(bool play)
    {
        SetupLanguage();
        MonsterLabel.gameObject.SetActive(true);

        // Boss display moves the name and label anchors to fixed world positions.
        NameAnchor.position = BossNamePosition;
        Anchor.position = BossLabelPosition;
    }

    public void HideLabel()
    {
        MonsterLabel.gameObject.SetActive(false);
    }

    public void HideWarning()
    {
        EnableWarning(false);
    }

    void Update()
    {
        if (WaveFlashTimer > 0)
        {
            WaveFlashTimer -= Time.deltaTime;
            if (WaveFlashTimer <= 0)
            {
                HideWaveLabel();
            }
        }
    }
}
