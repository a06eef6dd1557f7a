/*
 * Applies one of five per-element colour sets to six particle layers and then plays the main
 * system. The colours are inspector fields grouped by element, and each field is named after the
 * layer it tints. ApplyColor is the only entry point. Start colours stay on the systems between
 * calls, so it has to run every time the blast is shown, or the previous element's colours would
 * carry over.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

/// <summary>
/// Tints the sniper blast's particle layers by element, then plays the main system.
/// </summary>
public class FXSnipeBlast : MonoBehaviour
{
    /// <summary>
    /// The one system that ApplyColor plays. Play with no arguments also plays its child particle
    /// systems, so any layer placed under it in the hierarchy starts with it.
    /// </summary>
    public ParticleSystem main;
    public ParticleSystem dots_l;
    public ParticleSystem dots_r;
    public ParticleSystem main_bolt_a;
    public ParticleSystem Array01;
    public ParticleSystem Array01_up;
    public ParticleSystem block_glow1;

    /// <summary>
    /// Fire palette, with one colour per layer of the same name, written only in the ETY_FIRE
    /// branch.
    /// </summary>
    public Color Fire_dots_l;
    public Color Fire_dots_r;
    public Color Fire_main_bolt_a;
    public Color Fire_Array01;
    public Color Fire_Array01_up;
    public Color Fire_block_glow1;

    public Color Water_dots_l;
    public Color Water_dots_r;
    public Color Water_main_bolt_a;
    public Color Water_Array01;
    public Color Water_Array01_up;
    public Color Water_block_glow1;

    public Color Tree_dots_l;
    public Color Tree_dots_r;
    public Color Tree_main_bolt_a;
    public Color Tree_Array01;
    public Color Tree_Array01_up;
    public Color Tree_block_glow1;

    public Color Dark_dots_l;
    public Color Dark_dots_r;
    public Color Dark_main_bolt_a;
    public Color Dark_Array01;
    public Color Dark_Array01_up;
    public Color Dark_block_glow1;

    /// <summary>
    /// There is no ETY_LIGHT case, so this palette is reached through the default branch.
    /// </summary>
    public Color Light_dots_l;
    public Color Light_dots_r;
    public Color Light_main_bolt_a;
    public Color Light_Array01;
    public Color Light_Array01_up;
    public Color Light_block_glow1;

    /// <summary>
    /// Any element other than Fire, Water, Tree or Dark, including unlisted values, takes the Light
    /// palette.
    /// </summary>
    public void ApplyColor(eElementTypeId element)
    {
        // The five branches differ only in which palette they read. Adding a layer means adding a
        // colour field to every palette and a guarded assignment to every branch, or that layer
        // keeps the colour of the last element that set it.
        switch (element)
        {
            case eElementTypeId.ETY_FIRE:
                // Each layer is optional and skipped when unassigned; main is not checked and must
                // be assigned, since Play is called on it.
                if (dots_l != null) dots_l.startColor = Fire_dots_l;
                if (dots_r != null) dots_r.startColor = Fire_dots_r;
                if (main_bolt_a != null) main_bolt_a.startColor = Fire_main_bolt_a;
                if (Array01 != null) Array01.startColor = Fire_Array01;
                if (Array01_up != null) Array01_up.startColor = Fire_Array01_up;
                if (block_glow1 != null) block_glow1.startColor = Fire_block_glow1;
                break;
            case eElementTypeId.ETY_WATER:
                if (dots_l != null) dots_l.startColor = Water_dots_l;
                if (dots_r != null) dots_r.startColor = Water_dots_r;
                if (main_bolt_a != null) main_bolt_a.startColor = Water_main_bolt_a;
                if (Array01 != null) Array01.startColor = Water_Array01;
                if (Array01_up != null) Array01_up.startColor = Water_Array01_up;
                if (block_glow1 != null) block_glow1.startColor = Water_block_glow1;
                break;
            case eElementTypeId.ETY_TREE:
                if (dots_l != null) dots_l.startColor = Tree_dots_l;
                if (dots_r != null) dots_r.startColor = Tree_dots_r;
                if (main_bolt_a != null) main_bolt_a.startColor = Tree_main_bolt_a;
                if (Array01 != null) Array01.startColor = Tree_Array01;
                if (Array01_up != null) Array01_up.startColor = Tree_Array01_up;
                if (block_glow1 != null) block_glow1.startColor = Tree_block_glow1;
                break;
            case eElementTypeId.ETY_DARK:
                if (dots_l != null) dots_l.startColor = Dark_dots_l;
                if (dots_r != null) dots_r.startColor = Dark_dots_r;
                if (main_bolt_a != null) main_bolt_a.startColor = Dark_main_bolt_a;
                if (Array01 != null) Array01.startColor = Dark_Array01;
                if (Array01_up != null) Array01_up.startColor = Dark_Array01_up;
                if (block_glow1 != null) block_glow1.startColor = Dark_block_glow1;
                break;
            default:
                if (dots_l != null) dots_l.startColor = Light_dots_l;
                if (dots_r != null) dots_r.startColor = Light_dots_r;
                if (main_bolt_a != null) main_bolt_a.startColor = Light_main_bolt_a;
                if (Array01 != null) Array01.startColor = Light_Array01;
                if (Array01_up != null) Array01_up.startColor = Light_Array01_up;
                if (block_glow1 != null) block_glow1.startColor = Light_block_glow1;
                break;
        }
        // Colours must be set before Play, because startColor only affects particles emitted
        // afterwards.
        main.Play();
    }
}
