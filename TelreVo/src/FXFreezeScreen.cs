/*
 * Places a set of particle emitters around the edges of the normal-stage UI panel. Awake looks the
 * panel up once by its scene path and stores it. fxAlign then moves each assigned emitter under a
 * named anchor child of that panel and gives it a fixed local offset. Start, OnEnable and
 * OnOrientationChanged all lead back to fxAlign, so the layout is applied again each time they
 * run. Emitters left unassigned are skipped, and if the panel is not found nothing is moved.
 */
using UnityEngine;

public class FXFreezeScreen : MonoBehaviour
{
    public ParticleSystem particleTopLeft;
    public ParticleSystem particleTopMid;
    public ParticleSystem particleTopRight;
    public ParticleSystem particleLeft;
    public ParticleSystem particleRight;
    public ParticleSystem particleBottomLeft;
    public ParticleSystem particleBottomMid;
    public ParticleSystem particleBottomRight;
    public ParticleSystem particleMistTop;
    public ParticleSystem particleMistBottom;
    public ParticleSystem particleMistLeft;
    public ParticleSystem particleMistRight;

    /// <summary>
    /// Set once in Awake. If the path is absent it stays null, and every later alignment does
    /// nothing.
    /// </summary>
    private GameObject targetUIPanel;
    public int Rank = 1;

    private void Awake()
    {
        // GameObject.Find only returns active objects, so the panel must be active when this
        // component wakes.
        targetUIPanel = GameObject.Find("Scene/StageGui/LayerRoot/FluidPanel_NormalStage");
        if (targetUIPanel != null)
            fxAlign();
    }

    /// <summary>
    /// Applies the same constant offsets whatever orientation is passed in.
    /// </summary>
    public void OnOrientationChanged(DeviceOrientation ort)
    {
        fxAlign();
    }

    private void Start()
    {
        if (targetUIPanel != null)
            OnOrientationChanged(targetUIPanel.GetComponent<FluidUIPanel>().loadedOrientation);
    }

    /// <summary>
    /// On the first activation OnEnable runs between Awake and Start, so the layout can be applied
    /// up to three times. Repeating it is harmless because each pass sets absolute local positions.
    /// </summary>
    public void OnEnable()
    {
        if (targetUIPanel != null)
            OnOrientationChanged(targetUIPanel.GetComponent<FluidUIPanel>().loadedOrientation);
    }

    /// <summary>
    /// Each emitter is reparented and then given a local position. SetParent keeps the world
    /// position by default, so the localPosition write that follows decides the final placement.
    /// Afterwards the emitters are children of the panel's anchors rather than of this object, so
    /// disabling or destroying this object leaves them in place.
    /// </summary>
    public void fxAlign()
    {
        if (targetUIPanel != null)
        {
            Debug.Log(targetUIPanel.name);

            // Top left
            if (particleTopLeft != null)
            {
                // The anchor child must exist, because FindChild's result is dereferenced without
                // a check and a missing name throws.
                particleTopLeft.transform.SetParent(targetUIPanel.transform.FindChild("TopLeft").transform);
                // The z of -200 is shared by all eight edge emitters, which keeps them at one
                // depth relative to their anchors.
                particleTopLeft.transform.localPosition = new Vector3(
                    0f,
                    -200f,
                    -200f
                );
            }
            // Top mid
            if (particleTopMid != null)
            {
                particleTopMid.transform.SetParent(targetUIPanel.transform.FindChild("TopCenter").transform);
                particleTopMid.transform.localPosition = new Vector3(
                    0f,
                    250f,
                    -200f
                );
            }
            // Top right
            if (particleTopRight != null)
            {
                particleTopRight.transform.SetParent(targetUIPanel.transform.FindChild("TopRight").transform);
                particleTopRight.transform.localPosition = new Vector3(
                    240f,
                    0f,
                    -200f
                );
            }
            // Mid left
            if (particleLeft != null)
            {
                particleLeft.transform.SetParent(targetUIPanel.transform.FindChild("MidLeft").transform);
                particleLeft.transform.localPosition = new Vector3(
                    -50,
                    -100f,
                    -200f
                );
            }
            // Mid right
            if (particleRight != null)
            {
                particleRight.transform.SetParent(targetUIPanel.transform.FindChild("MidRight").transform);
                // Uses the same offset as the top-right emitter, applied relative to the MidRight
                // anchor.
                particleRight.transform.localPosition = new Vector3(
                    240f,
                    0f,
                    -200f
                );
            }
            // Bottom left
            if (particleBottomLeft != null)
            {
                particleBottomLeft.transform.SetParent(targetUIPanel.transform.FindChild("BotLeft").transform);
                particleBottomLeft.transform.localPosition = new Vector3(
                    -0f,
                    0f,
                    -200f
                );
            }
            // Bottom mid
            if (particleBottomMid != null)
            {
                particleBottomMid.transform.SetParent(targetUIPanel.transform.FindChild("BotCenter").transform);
                particleBottomMid.transform.localPosition = new Vector3(
                    -0f,
                    -250f,
                    -200f
                );
            }
            // Bottom right
            if (particleBottomRight != null)
            {
                particleBottomRight.transform.SetParent(targetUIPanel.transform.FindChild("BotRight").transform);
                particleBottomRight.transform.localPosition = new Vector3(
                    100f,
                    0f,
                    -200f
                );
            }
            // Mist top
            if (particleMistTop != null)
            {
                // The mist emitters reuse the edge anchors but sit exactly on the anchor, at its
                // own depth.
                particleMistTop.transform.SetParent(targetUIPanel.transform.FindChild("TopCenter").transform);
                particleMistTop.transform.localPosition = Vector3.zero;
            }
            // Mist bottom
            if (particleMistBottom != null)
            {
                particleMistBottom.transform.SetParent(targetUIPanel.transform.FindChild("BotCenter").transform);
                particleMistBottom.transform.localPosition = Vector3.zero;
            }
            // Mist left
            if (particleMistLeft != null)
            {
                particleMistLeft.transform.SetParent(targetUIPanel.transform.FindChild("MidLeft").transform);
                particleMistLeft.transform.localPosition = Vector3.zero;
            }
            // Mist right
            if (particleMistRight != null)
            {
                particleMistRight.transform.SetParent(targetUIPanel.transform.FindChild("MidRight").transform);
                particleMistRight.transform.localPosition = Vector3.zero;
            }
        }
    }
}
