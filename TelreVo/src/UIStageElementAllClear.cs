/*
 * Shows a timed all-clear sequence as a stage element. Play arms it hidden with a countdown, and
 * each Tick then advances a small state machine. The countdown expires and the animation plays
 * with an effect and an audio event. Once the animation ends, every empty unlocked board slot
 * glows for one second. Then three more effects and the KO background play, and the completion
 * callback fires. While armed, Tick never reaches base.Tick. The glow objects spawned by GlowBoard
 * are kept in glowList so that StopGlowBoard, called at the end of the glow phase and again from
 * Shutdown, can release them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Artificially invoke battle clear state.
/// </summary>
public class UIStageElementAllClear : TelreVo.StageElement
{
    public Animation anim;
    string animName;
    System.Action completeCallback;
    bool isPlaying;
    float delay;
    State state;
    private List<GameObject> glowList;
    enum State { Delay, PlayAnim, BoardGlow, DamageMonster };

    // logo marks
    public ex3DSprite left;
    public ex3DSprite right;
    public exTextureInfo leftEn;
    public exTextureInfo leftJa;
    public exTextureInfo rightEn;

    public override void Initialize(params object[] args)
    {
        base.Initialize();
        Hc = new TelreVo.HexCoord(-1, -1);
        PersistOnStageDone = false;
        AutoRemoveByTick = false;
        glowList = new List<GameObject>();

        // Japanese uses only the left mark with its Japanese texture and hides the right mark;
        // every other language shows both marks with English textures.
        if (GameData.Instance.currentLanguage == TelreVo.Game.Shared.eLanguages.ja)
        {
            left.textureInfo = leftJa;
            left.gameObject.SetActive(true);
            right.gameObject.SetActive(false);
        }
        else
        {
            left.textureInfo = leftEn;
            right.textureInfo = rightEn;
            left.gameObject.SetActive(true);
            right.gameObject.SetActive(true);
        }
    }

    public void Play(string _animName, float _delay, System.Action callback)
    {
        isPlaying = true;
        animName = _animName;
        delay = _delay;
        completeCallback = callback;
        state = State.Delay;
        // The element stays hidden until the Delay state's countdown reaches zero in Tick, which
        // activates it.
        gameObject.SetActive(false);
    }

    public override bool Tick(float dt)
    {
        if (isPlaying)
        {
            switch (state)
            {
                case State.Delay:
                    // The delay is reduced by dt on each tick. For example, a delay of 0.5 with dt
                    // 0.2 goes 0.3, 0.1, -0.1 and fires on the third tick.
                    delay -= dt;
                    if (delay <= 0f)
                    {
                        gameObject.SetActive(true);
                        state = State.PlayAnim;
                        ObjectPool.Instance.SpawnObject(TelreVo.BoardVfx.Instance.AllClearFX, transform.position);
                        AudioUtils.FireCustomEvent("StageAllClear");
                        // A null or empty name plays the component's default clip instead of a
                        // named one.
                        if (string.IsNullOrEmpty(animName))
                        {
                            anim.Play();
                        }
                        else
                        {
                            anim.Play(animName);
                        }
                    }
                    break;

                case State.PlayAnim:
                    // This polls until the clip stops, then reuses delay as the one-second timer
                    // for the glow phase.
                    if (!anim.isPlaying)
                    {
                        state = State.BoardGlow;
                        GlowBoard();
                        delay = 1f;
                    }
                    break;

                case State.BoardGlow:
                    delay -= dt;
                    if (delay <= 0f)
                    {
                        state = State.DamageMonster;
                        StopGlowBoard();
                        // These are three bursts, one offset by -100 on x and y, one by +100, and
                        // one at the element's own position.
                        ObjectPool.Instance.SpawnObject(TelreVo.BoardVfx.Instance.AllClearFX, transform.position + new Vector3(-100f, -100f, 0f));
                        ObjectPool.Instance.SpawnObject(TelreVo.BoardVfx.Instance.AllClearFX, transform.position + new Vector3(100f, 100f, 0f));
                        ObjectPool.Instance.SpawnObject(TelreVo.BoardVfx.Instance.AllClearFX, transform.position);
                        TelreVo.Hud.Instance.KOBackground.Play();
                    }
                    break;

                case State.DamageMonster:
                    // The callback runs once and is then cleared. isPlaying is reset only inside
                    // this branch, so with a null callback the element stays in DamageMonster and
                    // returns true on every later tick.
                    if (completeCallback != null)
                    {
                        completeCallback();
                        completeCallback = null;
                        isPlaying = false;
                    }
                    return true;
            }
            return false;
        }
        return base.Tick(dt);
    }

    void GlowBoard()
    {
        for (int col = 0; col < TelreVo.HexUtils.Columns; col++)
        {
            for (int numRows = TelreVo.HexUtils.NumRows(col), row = 0; row < numRows; row++)
            {
                // Slots is a flat array indexed col * MaxRows + row. NumRows limits each column,
                // so entries past a short column's height are never read.
                var slot = TelreVo.Stage.Current.Board.Slots[col * TelreVo.HexUtils.MaxRows + row];
                // Missing or locked slots get no glow.
                if (slot == null || slot.isLocked) continue;

                // Occupied slots are skipped too, so only empty unlocked slots glow.
                if (slot != null && slot.block != null) continue;
                
                glowList.Add( ObjectPool.Instance.SpawnObject( TelreVo.BoardVfx.Instance.bombGlow, slot.transform.position + Vector3.forward * UIDepthDefinition.BombGlow));
            }
        }
    }

    void StopGlowBoard()
    {
        // Each glow is released through its OnParticleEndDelete component, and the list is then
        // cleared so the later call from Shutdown finds nothing left to release.
        for (int i = glowList.Count - 1; i >= 0; --i)
        {
            glowList[i].GetComponent<OnParticleEndDelete>().ManualRelease();
        }
        glowList.Clear();
    }

    public override void Shutdown()
    {
        StopGlowBoard();
        base.Shutdown();
    }
}
