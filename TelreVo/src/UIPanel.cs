/*
 * Stack-managed panel with animated entry and exit. OnPushed wires the close button, and OnPopped
 * unhooks it and fires evOnPopped once. OnFocus activates the panel and either plays the
 * transition-in coroutine, calling OnShow when it finishes, or snaps into place and calls OnShow
 * at once. OnLoseFocus mirrors this with OnPreClose, the transition out, OnClose and deactivation.
 * Transitions move and sometimes scale the parent transform, not the panel itself, between an
 * off-screen start and the anchored resting place, following curves from CurveHelper;
 * isTransitionPlaying is true while one runs.
 */
using UnityEngine;
using System.Resources;
using System.Collections;

public class UIPanel : UIEntity
{
    public delegate void PanelEventHandler();
    public event PanelEventHandler evOnFocus;
    public event PanelEventHandler evOnLoseFocus;
    // fire when the panel is removed from stack
    public event PanelEventHandler evOnPopped;

    /// <summary>
    /// Used by the close button to ask GuiManager to close this panel.
    /// </summary>
    [System.NonSerialized]
    public eGUI_Id GUI_Id;
	// when transition to outside of screen and coming back, always using the same approach path, if set to true, anchor will determine the path
	public bool transitionOutOppositeDir = false;

    // true to mute sound effect when button is clicked, this will override the SFX enable flag
    public bool mutePanelSfx = false;

    [System.NonSerialized]
    public bool alwaysKeepActive = false;

    public UIButton btnClose;
    public ex3DSprite OverlaySprite;
    public Anchor screenAnchor = Anchor.MidCenter;
    public Anchor transitionDir = Anchor.BotCenter;
    public bool enableTransitionIn = true;
    public bool enableTransitionOut = true;
    public bool usingSimpleBackground = true;
    public Color backgroundColor = new Color( 0f, 0f, 0f, 0.6f );

	public bool isTransitionPlaying { get; private set; }

	public override string debugName()
	{
		return "UIPanel";
	}

    public virtual void Load()
	{
	}
    /// <summary>
    /// Drops every subscriber of all three events.
    /// </summary>
    public virtual void OnDestroy()
    {
        evOnFocus = null;
        evOnLoseFocus = null;
        evOnPopped = null;
    }
    public virtual void OnPushed()
    {
        if ( btnClose != null )
        {
            // Paired with the removal in OnPopped.
            btnClose.AddUniqueEventHandler( _OnBtnCloseClick );
        }
    }
    /// <summary>
    /// Before actually showing.
    /// </summary>
    public virtual void OnPreShow()
    {
    }
    /// <summary>
    /// Called after actually showed
    /// </summary>
    public virtual void OnShow()
    {
        // Panels whose GameObject name contains "Wait" show the spinner here and hide it again in
        // OnPopped.
        if ( gameObject.name.Contains( "Wait" ) )
        {
            GuiHelper.ShowSpinner( true );
        }
    }

    public virtual void OnPreClose()
    {
    }
    public virtual void OnClose()
    {
    }
    public virtual void OnPopped()
    {
        if ( btnClose != null )
        {
            btnClose.evClick -= _OnBtnCloseClick;
        }

        if ( evOnPopped != null )
        {
            evOnPopped();
            evOnPopped = null;
        }

        if ( gameObject.name.Contains( "Wait" ) )
        {
            GuiHelper.ShowSpinner( false );
        }
    }
    public virtual void Refresh()
    {
    }

    /// <summary>
    /// evOnFocus fires right after the transition starts, before OnShow runs at its end.
    /// </summary>
    public virtual void OnFocus()
    {
        isTransitionPlaying = false;

        // A newly pushed UIPanel isn't active yet.
        // A focus can be asked again while a transit-in coroutine is still going.
        if ( gameObject.activeSelf && !alwaysKeepActive )
        {
            if ( evOnFocus != null ) evOnFocus();
            return;
        }

        SetActive( true );
        OnPreShow();
        if ( enableTransitionIn )
        {
            // The coroutine runs up to its first yield immediately, so isTransitionPlaying is true
            // again when this returns.
            StartCoroutine( Transition( true ) );
        }
        else
        {
            // Without a transition, the parent is placed directly at the resting position.
            SetParentTransitionPos( false );
            OnShow();
        }

        if ( evOnFocus != null ) evOnFocus();
    }
    public virtual void OnLoseFocus( bool keep_active )
    {
        isTransitionPlaying = false;

        // Keeping the panel active skips the close path entirely; only the event fires.
        if ( keep_active )
        {
            if ( evOnLoseFocus != null ) evOnLoseFocus();
            return;
        }

        OnPreClose();
        if ( enableTransitionOut )
        {
            StartCoroutine( Transition( false ) );
        }
        else
        {
            OnClose();
            if ( !alwaysKeepActive )
            {
                SetActive( false );
            }
        }

        if ( evOnLoseFocus != null ) evOnLoseFocus();
    }

    /// <summary>
    /// Moves the parent: is_start true gives the off-screen start and false gives the resting
    /// place; z is preserved. Nothing happens when there is no parent. Scale is set only in the
    /// centered zoom mode.
    /// </summary>
    public void SetParentTransitionPos( bool is_start )
    {
        Transform parent = transform.parent;
        if ( parent == null ) return;
        Vector3 new_pos = GetTransitionOffset( screenAnchor, is_start, transitionDir );
        new_pos.z = parent.localPosition.z;
        
        parent.localPosition = new_pos;

        if ( screenAnchor == Anchor.MidCenter && transitionDir == Anchor.MidCenter )
        {
            if ( is_start )
            {
                parent.localScale = new Vector3( 0.1f, 0.1f, 0.1f );
            }
            else
            {
                parent.localScale = new Vector3( 1f, 1f, 1f );
            }
        }
    }

    /// <summary>
    /// The resting position is the anchor offset. Outside the centered case, the start is its
    /// negation, shifting the panel by its full size; for example, TopLeft with size 200x100 rests
    /// at (100,-50) and starts at (-100,50). In the centered case, the start sits just beyond the
    /// camera edge named by dir; for example, BotCenter with orthographicSize 5 and height 2 starts
    /// at (0,-6).
    /// </summary>
    private Vector3 GetTransitionOffset( Anchor a, bool is_start, Anchor dir )
    {
        Vector3 result = GetAnchorOffset( a );
        if ( a == Anchor.MidCenter && is_start )
        {
            Vector3 dir_pos = GetAnchorPosition( dir );
            result = dir_pos - GetAnchorOffset( dir );
            return result;
        }

        if ( is_start )
        {
            result *= -1;
        }

        return result;
    }
    /// <summary>
    /// Point reflection through the center; used only for transitions out when
    /// transitionOutOppositeDir is set.
    /// </summary>
    private Anchor GetOppositeDir( Anchor a )
    {
        switch ( a )
        {
        case Anchor.TopLeft: return Anchor.BotRight;
        case Anchor.TopCenter: return Anchor.BotCenter;
        case Anchor.TopRight: return Anchor.BotLeft;
        case Anchor.MidLeft: return Anchor.MidRight;
        case Anchor.MidCenter: return Anchor.MidCenter;
        case Anchor.MidRight: return Anchor.MidLeft;
        case Anchor.BotLeft: return Anchor.TopRight;
        case Anchor.BotCenter: return Anchor.TopCenter;
        case Anchor.BotRight: return Anchor.TopLeft;
        default:
            return Anchor.MidCenter;
        }
    }
    /// <summary>
    /// Point on the camera's visible edge, measured from its center in orthographic units; for
    /// example, orthographicSize 5 and aspect 1.5 give TopRight (7.5, 5).
    /// </summary>
    private Vector3 GetAnchorPosition( Anchor a )
    {
        Vector3 result = Vector3.zero;
        FluidUICamera mainCam = FluidUICamera.GetFluidUICamera();
        Camera compCamera = mainCam.gameObject.GetComponent< Camera >();
        Vector2 range = Vector2.zero;
        range.x = compCamera.orthographicSize * compCamera.aspect;
        range.y = compCamera.orthographicSize;
        switch ( a )
        {
        case Anchor.TopLeft:
            result.x = -range.x;
            result.y = range.y;
            break;
        case Anchor.TopCenter:
            result.x = 0;
            result.y = range.y;
            break;
        case Anchor.TopRight:
            result.x = range.x;
            result.y = range.y;
            break;
        case Anchor.MidLeft:
            result.x = -range.x;
            result.y = 0;
            break;
        case Anchor.MidCenter:
            result.x = 0;
            result.y = 0;
            break;
        case Anchor.MidRight:
            result.x = range.x;
            result.y = 0;
            break;
        case Anchor.BotLeft:
            result.x = -range.x;
            result.y = -range.y;
            break;
        case Anchor.BotCenter:
            result.x = 0;
            result.y = -range.y;
            break;
        case Anchor.BotRight:
            result.x = range.x;
            result.y = -range.y;
            break;
        }

        return result;
    }
    /// <summary>
    /// Vector from the anchor point to the panel's center when the panel sits just inside that
    /// anchor, using the unscaled size.
    /// </summary>
    private Vector3 GetAnchorOffset( Anchor a )
    {
        Vector2 size = GetSize( false );
        Vector3 result = Vector3.zero;
        switch ( a )
        {
        case Anchor.TopLeft:
            result.x = size.x * 0.5f;
            result.y = -size.y * 0.5f;
            break;
        case Anchor.TopCenter:
            result.x = 0;
            result.y = -size.y * 0.5f;
            break;
        case Anchor.TopRight:
            result.x = -size.x * 0.5f;
            result.y = -size.y * 0.5f;
            break;
        case Anchor.MidLeft:
            result.x = size.x * 0.5f;
            result.y = 0;
            break;
        case Anchor.MidCenter:
            result.x = 0;
            result.y = 0;
            break;
        case Anchor.MidRight:
            result.x = -size.x * 0.5f;
            result.y = 0;
            break;
        case Anchor.BotLeft:
            result.x = size.x * 0.5f;
            result.y = size.y * 0.5f;
            break;
        case Anchor.BotCenter:
            result.x = 0;
            result.y = size.y * 0.5f;
            break;
        case Anchor.BotRight:
            result.x = -size.x * 0.5f;
            result.y = size.y * 0.5f;
            break;
        }

        return result;
    }

    private IEnumerator Transition( bool transit_in )
    {
        isTransitionPlaying = true;
		// The opposite direction is used only for transitions out.
		Anchor trans_dir = transitionDir;
		if( !transit_in && transitionOutOppositeDir )
		{
			trans_dir = GetOppositeDir( transitionDir );
		}
        // For a transition out, start and end are swapped, so the panel travels from its resting
        // place to the off-screen position.
        Vector3 start_offset = GetTransitionOffset( screenAnchor, transit_in, trans_dir );
        Vector3 end_offset = GetTransitionOffset( screenAnchor, !transit_in, trans_dir );
        start_offset.z = transform.parent.localPosition.z;
        end_offset.z = transform.parent.localPosition.z;
        Vector3 dir = ( end_offset - start_offset );
        float dist = dir.magnitude;
        dir.Normalize();

        float start_s = 1.0f;
        float end_s = 1.0f;
        bool enable_scale = false;
        // In zoom mode the scale is interpolated between 0.1 and 1 alongside the movement.
        if ( screenAnchor == Anchor.MidCenter && transitionDir == Anchor.MidCenter )
        {
            if ( transit_in )
            {
                start_s = 0.1f;
            }
            else
            {
                end_s = 0.1f;
            }

            enable_scale = true;
        }

        AnimationCurve curve = null;
        if ( transit_in )
        {
            curve = CurveHelper.Instance.UIPanelTransitionIn;
        }
        else
        {
            curve = CurveHelper.Instance.UIPanelTransitionOut;
        }

        // With a zero duration the loop is skipped: the parent keeps its current position and the
        // completion step runs at once.
        float lengthSec = CurveHelper.Instance.GetDuration( curve );
        float t = 0;

        while ( t < lengthSec )
        {
            t += Time.deltaTime;
            // The curve value c maps 0 to the start and 1 to the end; values outside that range
            // overshoot along the same line.
            float c = curve.Evaluate( Mathf.Min( t, lengthSec ) );
            Vector3 pos = start_offset + dir * c * dist;
            // The last frame snaps exactly to end_offset, whatever the curve returns at the end.
            if ( t >= lengthSec )
            {
                pos = end_offset;
            }
            transform.parent.localPosition = pos;

            if ( enable_scale )
            {
                float s = Mathf.Lerp( start_s, end_s, c );
                transform.parent.localScale = new Vector3( s, s, s );
            }

            // Advances one step per frame.
            yield return new WaitForEndOfFrame();
        }

        // transition in
        if ( transit_in )
        {
            OnShow();
        }
        else
        {
            // Runs only after the exit animation finishes, so the panel is deactivated after it
            // has left the screen.
            OnClose();
            if ( !alwaysKeepActive )
            {
                SetActive( false );
            }
        }

        isTransitionPlaying = false;

        yield return null;
    }

    // button listener
    protected void _OnBtnCloseClick( UIButton src )
    {
        GuiManager.Instance.CloseUIPanel( GUI_Id, eGUI_Control.GUI_NORMAL, true );
    }
}
