/*
 * Runs a stack of UI panels on a Unity scene and sends touch input to the UI entities drawn on it.
 * Opening and closing a panel are coroutines that set isPanelTransitionPlaying. While one runs,
 * new requests are buffered or queued, and Update starts at most one pending request per frame
 * once it ends. The panel stack, the parallel list of background transitions, the priority
 * containers and the GUI background all take their depth from the same z formula. The formula is a
 * base plus one GUIZInterval step per stack level. Hit testing uses that depth to ignore
 * everything below the top panel. Touches go to one active entity at a time, which is picked by
 * raycasting through the cameras in array order. That entity may spawn a pickup entity that
 * follows the finger and is dropped on another entity.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using TelreVo;
using TelreVo.Game.ServiceModel;

/// <summary>
/// Each touch is routed through a single active entity and its camera. Panel requests are
/// serialised against the one running transition.
/// </summary>
public class GuiManager : MonoBehaviour {
	public delegate void TouchedEventHandler(UIEntity entity);
	public event TouchedEventHandler OnTouched;

	public Camera[] cameras;

	public LayerMask selectionMask;

	/// <summary>
	/// Entities that get OnUpdate each frame. It is rebuilt by a scene scan whenever RefreshCache
	/// is called, and stays null until the first rescan.
	/// </summary>
	private UIEntity[] uiEntities = null;

	private UIEntity activeEntity;
	private Camera activeCamera;
	
	/// <summary>
	/// Both arrays are indexed by the integer value of eGUI_Id. allGuiNames holds the resource name
	/// of each panel, and preloadPanels holds instances kept alive across pops.
	/// </summary>
	private string[] allGuiNames = new string[114];
 	private UIPanel[] preloadPanels = new UIPanel[114];

	private float GUIZBase = -200f;
	public float GUIZInterval = 200f;

	/// <summary>
	/// Indexed by the integer value of Anchor; filled from the FluidUIPanel found in Awake.
	/// </summary>
	private Transform[] screenAnchors = new Transform[9];

	/// <summary>
	/// One list per anchor, with one container transform per stack depth, created lazily by
	/// GetPriorityTransform.
	/// </summary>
	private List<Transform>[] priorityContainers = new List<Transform>[9];
	private Stack<UIPanel> panelStack = new Stack<UIPanel>();
	/// <summary>
	/// Opens requested with OpenUIPanel while a transition plays; these run before anything in the
	/// other lists. Queued opens only run when the stack is empty, or within the
	/// ForceFetchQueuedPanel limit.
	/// </summary>
	private List<UIPanelBufferItem> panelOpenBuffer = new List<UIPanelBufferItem>();

	// for sequential popup
	private List<UIPanelBufferItem> panelOpenQueue = new List<UIPanelBufferItem>();
	private List<UIPanelBufferItem> panelCloseQueue = new List<UIPanelBufferItem>();
	private List<UIPanelBufferItem> panelReplaceQueue = new List<UIPanelBufferItem>();

	private UIEntity pickupEntity;
	private UIEntity pickupSourceEntity;
	private Camera pickupCamera;

	/// <summary>
	/// Kept index-aligned with panelStack: entry i is the background transition of the panel at
	/// depth i, and it may be null.
	/// </summary>
	private List<UITransition> transitionStack = new List<UITransition>();

	private Vector2 lastPos;
	/// <summary>
	/// Exponential average of recent drag deltas, halved on every update, and handed to entities
	/// when a touch is released.
	/// </summary>
	private Vector2 deltaSmooth;

	public static GuiManager Instance { get; private set; }
	/// <summary>
	/// Only the instance that becomes Instance initialises its state; a second manager leaves
	/// Instance untouched.
	/// </summary>
	private void Awake() {
		// The loading screen's manager (for the offline message box) gives way to the scene loaded over it.
		if (null == Instance || Instance.tag == "Loader") {
			Instance = this;

			for (int i = 0; i < 9; ++i)
				priorityContainers [i] = new List<Transform>();

			// Places the z base one interval plus 200 behind the fluid panel's own depth, so stack
			// level 0 sits there and higher levels move toward negative z.
			FluidUIPanel fups = this.transform.GetComponentInChildren<FluidUIPanel>();
			if (fups != null) {
				this.screenAnchors = fups.GetAnchorTransforms();
				this.GUIZBase = fups.transform.localPosition.z - this.GUIZInterval - 200.0f;
			}
			if (this.GUIBackground != null) this.GUIBackground.gameObject.SetActive(false);

			GuiNameTable nameTable = Resources.Load<GuiNameTable>("UI/_GuiNameTable");
			if (nameTable != null) {
				foreach (var item in nameTable.nameTable) {
					this.allGuiNames [(int)item.id] = item.name;
				}
			}

			// Widens selectionMask with every camera's culling mask, so at first each camera
			// passes the check in OnTouchBegin.
			for (int i = 0; i < this.cameras.Length; i++)
				this.AddSelectionMask (this.cameras [i].cullingMask);

			this.refresh = false;

			this.EnableInputFocusRect = false;
			this.inputFocusTransform = null;
			this.inputFocusSize = Vector2.zero;

			// A release counts as a tap only if it lands within 5% of screen height from the
			// press, e.g. 54 pixels on a 1080-pixel-high screen.
			this.tapSpaceThreshold = Screen.height * 0.05f;
		}
	}

	public bool isPanelTransitionPlaying { get; private set; }
	/// <summary>
	/// Drops references and empties the stack and the open lists. Instance is cleared only if it
	/// still points at this manager.
	/// </summary>
	private void OnDestroy() {
		uiEntities = null;

		activeEntity = null;
		pickupEntity = null;
		pickupSourceEntity = null;
		pickupCamera = null;

		preloadPanels = null;

		for (int i = 0; i < this.priorityContainers.Length; ++i)
			this.priorityContainers [i].Clear ();

		panelStack.Clear ();
		panelOpenBuffer.Clear ();
		panelOpenQueue.Clear ();

		activeCamera = null;
		if (Instance == this) Instance = null;
	}

	private bool refresh;
	/// <summary>
	/// Defers the rescan of UIEntity objects to the next Update, so several calls in one frame cost
	/// one FindObjectsOfType.
	/// </summary>
	public void RefreshCache() {
		refresh = true;
	}

	/// <summary>
	/// Adds an entity without a full rescan by growing the array by one.
	/// </summary>
	public void AppendEntity(UIEntity entity) {
		Array.Resize (ref uiEntities, uiEntities.Length + 1);
		uiEntities [uiEntities.Length - 1] = entity;
	}

	public UISwipe SwipePrefab;
	/// <summary>
	/// Instantiates the swipe prefab under the given panel with the two handlers, and resets its
	/// scale after reparenting.
	/// </summary>
	public UISwipe AddSwipeControl(Transform panel, UIButton.ButtonEventHandler left, UIButton.ButtonEventHandler right) {
		var go = Instantiate (this.SwipePrefab) as UISwipe;
		go.Initialise (left, right);
		go.transform.SetParent (panel);
		go.transform.localScale = Vector3.one;
		return go;
	}

	public AsyncOperation unloadUnusedObjectOp;
	private void Update() {
		if (refresh) {
			uiEntities = FindObjectsOfType<UIEntity>();
			refresh = false;
		}
		
		// Each branch starts at most one pending request. Opening sets isPanelTransitionPlaying
		// synchronously inside StartCoroutine, which holds off the next request until the
		// coroutine finishes.
		if (!isPanelTransitionPlaying) {
			if (panelOpenBuffer.Count > 0) {
				UIPanelBufferItem item = panelOpenBuffer [0];
				panelOpenBuffer.RemoveAt (0);
				StartCoroutine(UIPanelOpenTransition(item.panel, item.control, item.bgTransition));
			} else if ((panelStack.Count == 0 || (forceFetchQueuedPanel && panelStack.Count <= forceFetchStackLimit)) && panelOpenQueue.Count > 0) {
				// The queue is filled at its front, so the most recently queued panel opens first.
				UIPanelBufferItem item = panelOpenQueue [0];
				panelOpenQueue.RemoveAt (0);
				StartCoroutine(UIPanelOpenTransition(item.panel, item.control, item.bgTransition));
			} else if (panelCloseQueue.Count > 0) {
				UIPanelBufferItem item = panelCloseQueue [0];
				panelCloseQueue.RemoveAt (0);
				// Passes allowQueuedClose false, so a close taken from the queue is never
				// re-queued if a transition is still running.
				CloseUIPanel (item.panelId, item.control, false);
			} else if (panelReplaceQueue.Count > 0) {
				UIPanelBufferItem item = panelReplaceQueue [0];
				panelReplaceQueue.RemoveAt (0);
				ReplaceUIPanel (item.panelId, item.replacePanelId);
			}
		}

		// Drops the reference to the asset-unload operation that PopUIPanel started, once it
		// completes.
		if (unloadUnusedObjectOp != null && unloadUnusedObjectOp.isDone) {
			unloadUnusedObjectOp = null;
		}

		if (uiEntities == null) return;

		float dt = Time.deltaTime;

		// Input is handled before entities update, so entities see this frame's down, drag and up
		// events.
		this.UpdateInput();
		foreach (UIEntity entity in uiEntities) {
			if(null == entity || null == entity.gameObject)
				continue;
			
			if(!entity.gameObject.activeInHierarchy)
				continue;

			entity.OnUpdate (dt);
		}
	}

	/// <summary>
	/// Adds or removes layer bits; a camera whose culling mask shares no bit with this mask is
	/// skipped by touch selection.
	/// </summary>
	public void AddSelectionMask(int mask) { selectionMask.value |= mask; }
	public void RemoveSelectionMask(int mask) { selectionMask.value &= ~mask; }
	/// <summary>
	/// Only exactly one or two touches are handled; three or more are ignored.
	/// </summary>
	private void UpdateInput() {
		if(InputManager.Instance.Touches.Count == 1) {
			this.UpdateInputSingle(InputManager.Instance.Touches[0]);
		} else if(InputManager.Instance.Touches.Count == 2) {
			this.UpdateInputMulti(InputManager.Instance.Touches);
		}
	}

	private const float doubleTapValidInterval = 0.3f;

	private Vector2 lastDownPos = Vector2.zero;
	private float lastDownTime = 0.0f;
	private float lastUpTime = 0.0f;
	public UnityEngine.Transform GUIBackground;
	private bool forceFetchQueuedPanel;
	private int forceFetchStackLimit;
	private const float tapTimeThreshold = .5f;
	/// <summary>
	/// Set in Awake to 5% of screen height; compared squared against the press-to-release distance.
	/// </summary>
	private float tapSpaceThreshold;

	/// <summary>
	/// Two-finger input. It hit-tests the first touch, then the second, and either pinches or pans
	/// the resulting entity, using the first touch's position as the pan point.
	/// </summary>
	private void UpdateInputMulti(List<DrTouch> touches) {
		DrTouch t1 = touches [0];
		DrTouch t2 = touches [1];

		Vector2 pos = t1.position;

		// A new finger resets both deltas and the smoothing, so the first frame of a gesture
		// produces no jump.
		if (t1.phase == TouchPhase.Began || t2.phase == TouchPhase.Began) {
			t1.delta = t2.delta = Vector2.zero;
			deltaSmooth = Vector2.zero;
		}

		if (activeEntity == null) {
			this.OnTouchBegin(t1.position);
			lastPos = pos;
		}

		if (activeEntity == null) {
			this.OnTouchBegin(t2.position);
			lastPos = pos;
		}

		if (activeEntity == null) return;

		// A negative dot product means the fingers move in opposing directions, which is treated
		// as a pinch. Anything else is a two-finger pan.
		float dot = Vector2.Dot(t1.delta, t2.delta);
		// The pinch amount is the current world distance minus the distance at positions pushed
		// forward by their deltas. It is positive when the fingers are closing.
		if (dot < 0f) {
			float dist1 = Vector3.Distance(activeCamera.ScreenToWorldPoint(t1.position + t1.delta),
				activeCamera.ScreenToWorldPoint(t2.position + t2.delta));
			float dist2 = Vector3.Distance(activeCamera.ScreenToWorldPoint(t1.position),
				activeCamera.ScreenToWorldPoint(t2.position));
			this.OnTouchPinch(dist2 - dist1);
		} else {
			// Pan delta in world units, smoothed as (old + delta) / 2. For example, deltas of 4
			// then 4 give 2 then 3.
			Vector2 delta = activeCamera.ScreenToWorldPoint(pos) - activeCamera.ScreenToWorldPoint(lastPos);
			deltaSmooth += delta;
			deltaSmooth *= 0.5f;
			this.OnTouchPinchMove(deltaSmooth);
		}

		lastPos = pos;
	}

	/// <summary>
	/// Single-touch state machine: press selects an entity, move drags it and any pickup, release
	/// ends both.
	/// </summary>
	private void UpdateInputSingle(DrTouch touch) {
		switch (touch.phase) {
		case TouchPhase.Began:
			this.OnTouchBegin (touch.position);
			break;
		case TouchPhase.Moved:
			this.OnTouchDrag (touch.position);
			this.OnPickupEntityMove (touch.position);
			break;
		case TouchPhase.Ended:
		case TouchPhase.Canceled:
			// A double tap fires when this Ended comes within 0.3 s of the previous release. It is
			// sent before OnTouchEnd so the entity is still active.
			if (touch.phase == TouchPhase.Ended) {
				if ((Time.time - this.lastUpTime) < doubleTapValidInterval)
					this.OnDoubleTap ();
			}

			this.OnTouchEnd (touch.position, false);
			this.OnPickupEntityDrop (touch.position);

			this.lastUpTime = Time.time;
			break;
		}
	}

	/// <summary>
	/// Cancels the current touch with the last known position when the active entity goes away.
	/// </summary>
	public void OnActiveEntityRemoved(UIEntity ent) {
		if (null != ent && null != activeEntity && ent == activeEntity) {
			this.OnTouchEnd (lastPos, true);
		}
	}

	private void OnTouchPinchMove(Vector2 delta) {
		if (this.activeEntity != null)
			this.activeEntity.OnPinchPan (delta);
	}

	public bool EnableScreenSleep { get; set; }
	private void OnTouchPinch(float delta) {
		if (this.activeEntity != null)
			this.activeEntity.OnPinch (delta);
	}

	private void OnDoubleTap() {
		if (this.activeEntity != null)
			this.activeEntity.OnDoubleTap ();
	}

	/// <summary>
	/// Any entity still held is released first. Then the cameras are tried in array order, and the
	/// first one whose raycast hits an entity takes the touch.
	/// </summary>
	private void OnTouchBegin(Vector2 pos) {
		if (this.activeEntity != null)
			this.activeEntity.OnUp_ (pos, false, this.deltaSmooth);

		this.activeEntity = null;
		this.activeCamera = null;
		for (int i = 0; i < this.cameras.Length; i++)
		{
			Camera camera = this.cameras[i];
			if ((camera.cullingMask & this.selectionMask.value) == 0)
				continue;
            
			UIEntity entity = HitTest(camera, pos, false);
			if (null == entity)
				continue;

			if (this.OnTouched != null)
				this.OnTouched (entity);

			this.activeEntity = entity;
			this.activeCamera = camera;
			entity.OnDown_(pos);

			this.lastDownPos = this.lastPos = pos;
			this.lastDownTime = Time.time;
			this.deltaSmooth = Vector2.zero;
			break;
		}

		// A touch restores the system sleep timeout once when EnableScreenSleep was set.
		if (this.EnableScreenSleep) {
			this.EnableScreenSleep = false;
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
	}

	/// <summary>
	/// The second argument of OnUp_ is true when the release should not count as a tap: held 0.5 s
	/// or longer, moved past tapSpaceThreshold, or cancelled.
	/// </summary>
	public void OnTouchEnd(Vector2 pos, bool cancel) {
		if (this.activeEntity != null) {
			// For example, a release after 0.2 s and 10 pixels of movement on a 1080-pixel screen
			// is a tap, because 100 < 54² = 2916.
			bool treatedAsTap = ((Time.time - this.lastDownTime) < tapTimeThreshold) && ((pos - this.lastDownPos).sqrMagnitude < tapSpaceThreshold * tapSpaceThreshold);
			this.activeEntity.OnUp_ (pos, !treatedAsTap || cancel, this.deltaSmooth);
		}

		this.lastPos = pos;

		this.activeEntity = null;
		this.activeCamera = null;
	}

	/// <summary>
	/// The ray is built from the new position before lastPos is updated. The same ray is reused
	/// below for the parent hit check.
	/// </summary>
	public void OnTouchDrag(Vector2 pos) {
		if (null == this.activeEntity || this.activeCamera == null)
			return;

		Vector2 delta = activeCamera.ScreenToWorldPoint(pos) - activeCamera.ScreenToWorldPoint(lastPos);
		Ray ray = this.activeCamera.ScreenPointToRay(pos);

		this.lastPos = pos;
		this.deltaSmooth += delta;
		this.deltaSmooth *= 0.5f;

		this.activeEntity.OnDrag_ (pos, delta);

		// Leaving the entity's collider, or an entity that allows pickup on drag, ends this touch
		// as cancelled. It may also spawn a pickup entity that follows the finger.
		if (!this.activeEntity.IntersectRay (ray) || this.activeEntity.AllowPickupOnDrag()) {
			this.ClearPickupEntity (true);
			if (this.activeEntity.enablePickup) {
				this.pickupEntity = this.activeEntity.OnPickup ();
				if (this.pickupEntity != null) {
					this.pickupCamera = this.activeCamera;
					this.pickupSourceEntity = this.activeEntity;
				}
			}
			// The parent is read before OnTouchEnd clears activeEntity. If no pickup started and
			// the finger is over a parent entity, the touch is restarted there so the parent
			// continues the drag.
			Transform cachedTransform = this.activeEntity.transform.parent;
			this.OnTouchEnd (pos, true);

			if (cachedTransform && this.pickupEntity == null) {
				UIEntity uie = cachedTransform.GetComponent<UIEntity> ();
				if (uie && uie.IntersectRay (ray))
					OnTouchBegin (pos);
			}
		}
	}

	/// <summary>
	/// Always destroys the dragged object. The source entity is told of the cancel only when
	/// cancel_pickup is true.
	/// </summary>
	public void ClearPickupEntity(bool cancel_pickup) {
		if (this.pickupEntity != null) {
			if (cancel_pickup && this.pickupSourceEntity != null) {
				this.pickupSourceEntity.OnCancelPickup(this.pickupEntity);
			}
			GameObject.Destroy (this.pickupEntity.gameObject);
		}
		this.pickupEntity = null;
		this.pickupSourceEntity = null;
		this.pickupCamera = null;
	}

	/// <summary>
	/// A drop onto the entity that produced the pickup is ignored. A target that refuses it, or no
	/// target at all, counts as cancelled.
	/// </summary>
	public void OnPickupEntityDrop(Vector2 pos) {
		if (this.pickupEntity == null || this.pickupCamera == null) {
			this.ClearPickupEntity (true);
			return;
		}
		bool ok = false;
		UIEntity target = HitTest (this.pickupCamera, pos, true);
		if (null != target && target != this.pickupSourceEntity) {
			ok = target.OnDrop (this.pickupEntity);
		}
		this.ClearPickupEntity (!ok);
	}

	/// <summary>
	/// The pickup is placed half an interval in front of the top panel. With the default values and
	/// one panel open: -0.5 × 200 − 200 = -300.
	/// </summary>
	public void OnPickupEntityMove(Vector2 pos) {
		if (this.pickupCamera == null || this.pickupEntity == null)
			return;
		Vector3 position = pickupCamera.ScreenToWorldPoint(pos);
		position.z = (-(this.panelStack.Count - 1) - 0.5f) * GUIZInterval + GUIZBase;
		this.pickupEntity.transform.position = position;
		this.pickupEntity.OnPickupUpdate ();
	}

	Rect inputFocusRect = new Rect ();

	/// <summary>
	/// Returns the entity under the screen point, or null while a transition plays, outside the
	/// focus rect, or when the hit is clipped by its container. With drop_entity set, it also
	/// returns null when the result does not accept drops.
	/// </summary>
	private UIEntity HitTest(Camera camera, Vector2 pos, bool drop_entity) {
		if (this.isPanelTransitionPlaying)
			return null;

		// Casting appropriate UI layer by considering hierarchy order in GUI stack.
		int panel_count = this.panelStack.Count;
		float minZ = float.PositiveInfinity;
		// Limits the raycast depth to half an interval behind the top panel. With one panel, base
		// -200 and interval 200, this gives minZ = -100, so the top panel at -200 is hit and
		// deeper panels are not. With an empty stack, every depth counts.
		if (panel_count > 0)
			minZ = -(panel_count - 1 - 0.5f) * GUIZInterval + GUIZBase;
		Vector2 point = camera.ScreenToWorldPoint(pos);

		// When a focus rect is enabled, only touches inside a box of inputFocusSize centred on
		// inputFocusTransform pass. A null transform blocks all touches.
		if (EnableInputFocusRect) {
			if (inputFocusTransform == null) return null;
			inputFocusRect.x = inputFocusTransform.position.x - inputFocusSize.x * 0.5f;
			inputFocusRect.y = inputFocusTransform.position.y - inputFocusSize.y * 0.5f;
			inputFocusRect.width = inputFocusSize.x;
			inputFocusRect.height = inputFocusSize.y;
			if (!inputFocusRect.Contains (point)) return null;
		}

		// A zero direction makes this a point query at the touch position, limited to the camera's
		// culling layers.
		RaycastHit2D hitInfo = Physics2D.Raycast(point, Vector2.zero, float.MaxValue, camera.cullingMask, float.NegativeInfinity, minZ);
		if (hitInfo.collider == null)
			return null;
		GameObject hitTarget = hitInfo.collider.gameObject;

		// The collider may sit on a child object, so the direct parent is also checked for a
		// UIEntity.
		UIEntity ret = hitTarget.GetComponent<UIEntity> ();
		if (ret == null && hitTarget.transform.parent != null) {
			GameObject parent = hitTarget.transform.parent.gameObject;
			if(null != parent)
				ret = parent.GetComponent<UIEntity>();
		}


		if (ret != null) {
			UIContainer uic = ret.getParentContainer ();
			if (uic != null) {
				// Entities inside a container are clipped by the container rect. The container is
				// recorded as the target and returned in place of the child.
				if (!uic.GetRect ().Contains (point))
					return null;
				if (!drop_entity || (drop_entity && uic.enableDrop))
					uic.SetTarget (ret);
				ret = uic;
			}

			if (drop_entity && !ret.enableDrop)
				return null;
			return ret;
		}

		// Fall to the background
		return null;
	}

	/// <summary>
	/// Reuses the preloaded instance when one exists, otherwise instantiates and loads a new one.
	/// The panel is returned inactive either way.
	/// </summary>
	private UIPanel CreateUIPanel(eGUI_Id gui_id)
	{
		int guiid_int = (int)gui_id;

		UIPanel p = this.preloadPanels [guiid_int];
		if(null == p) {
			p = this.InstantiateUIPanel (gui_id);
			p.Load ();
		}

		if (p == null)
			return null;

		p.SetActive (false);

		return p;
	}

	/// <summary>
	/// Records the current stack depth: queued panels may then open while the stack is no deeper
	/// than that. For example, enabling at depth 2 lets one queued panel open, reaching depth 3,
	/// and the rest wait.
	/// </summary>
	public void ForceFetchQueuedPanel (bool enable = true) {
		forceFetchQueuedPanel = enable;
		if (enable) {
			forceFetchStackLimit = panelStack.Count;
		} else {
			forceFetchStackLimit = 0;
		}
	}

	/// <summary>
	/// Creates the panel and its transition now but defers opening until the queue conditions in
	/// Update allow it. The panel callback runs after queuing.
	/// </summary>
	public UIPanel OpenUIPanelQueued(eGUI_Id gui_id, eGUI_Control gui_control = eGUI_Control.GUI_NORMAL, Action<UIPanel> func = null, string bg_transition_name = null, Action<UITransition> trans_func = null) {
		if (gui_id == eGUI_Id.GUI_NULL)
			return null;
		
		UIPanel p = CreateUIPanel(gui_id);
		if (p == null)
			return null;

		UITransition Background_transition = CreateBackgroundTransition (bg_transition_name);
		if (trans_func != null)
			trans_func (Background_transition);

		panelOpenQueue.Insert(0, new UIPanelBufferItem() { panel = p, control = gui_control, bgTransition = Background_transition });
		if (func != null)
			func (p);
		return p;
	}

	/// <summary>
	/// The panel callback runs before the transition is created. If a transition is playing, the
	/// open is buffered, and the panel is still returned for immediate setup.
	/// </summary>
	public UIPanel OpenUIPanel(eGUI_Id gui_id, eGUI_Control gui_control = eGUI_Control.GUI_NORMAL, Action<UIPanel> func = null, string bg_transition_name = null, Action<UITransition> trans_func = null) {

		if (gui_id == eGUI_Id.GUI_NULL)
			return null;

		UIPanel p = CreateUIPanel(gui_id);
		if (p == null)
			return null;

		if (func != null)
			func(p);

		UITransition Background_transition = CreateBackgroundTransition (bg_transition_name);
		if (trans_func != null)
			trans_func (Background_transition);

		if (isPanelTransitionPlaying) {
			panelOpenBuffer.Add(new UIPanelBufferItem() { panel = p, control = gui_control, bgTransition = Background_transition });
			return p;
		}
		StartCoroutine(UIPanelOpenTransition(p, gui_control, Background_transition));
		return p;
	}

	/// <summary>
	/// Puts the shared background half an interval behind the top panel. It is shown, tinted with
	/// the top panel's backgroundColor, only when ShouldUseSimpleBackground allows it.
	/// </summary>
	private void UpdateGUIBackground() {
		if (null != GUIBackground) {
			if (panelStack.Count > 0) {
				Vector3 p = this.GUIBackground.transform.localPosition;
				p.z = -(this.panelStack.Count - 1) * GUIZInterval + GUIZInterval * 0.5f + GUIZBase;
				this.GUIBackground.transform.localPosition = p;
				ex3DSprite s = this.GUIBackground.gameObject.GetComponent<ex3DSprite> ();
				if (ShouldUseSimpleBackground()) {
					this.GUIBackground.gameObject.SetActive(true);
					UIPanel top = this.panelStack.Peek ();
					if (top != null) {
						s.color = top.backgroundColor;
					}
				} else {
					this.GUIBackground.gameObject.SetActive (false);
				}
			} else {
				this.GUIBackground.gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Indices count from the bottom of the stack, and transitionStack index i belongs to the panel
	/// at depth i. Stack enumeration runs from the top down.
	/// </summary>
	private bool ShouldUseSimpleBackground() {
		// Find the top transition which is active.
		int transitionIndex = this.transitionStack.Count - 1;
		while (transitionIndex >= 0) {
			var trans = transitionStack[transitionIndex];
			if (trans != null && trans.gameObject.activeSelf)
				break;
			transitionIndex--;
		}
		// Find the top panel which should use the simple background.
		int panelIndex = panelStack.Count - 1;
		// panelIndex ends at the highest panel that uses the simple background and is either the
		// top panel or active, or at -1 if there is none.
		foreach (var panel in panelStack) {
			if ((panelIndex == this.panelStack.Count - 1 || panel.gameObject.activeSelf) && panel.usingSimpleBackground)
				break;
			panelIndex--;
		}
		// Without an active transition, any such panel is enough.
		if (transitionIndex < 0)
			return panelIndex >= 0;
		// Find the top active panel which should use the simple background.
		int curIndex = this.panelStack.Count - 1;
		// Otherwise, an active panel is needed below panelIndex and at or above the depth of the
		// top active transition.
		foreach (var panel in panelStack) {
			if (curIndex < panelIndex && curIndex >= transitionIndex && panel.gameObject.activeSelf)
				break;
			curIndex--;
		}
		return curIndex >= 0;
	}

	/// <summary>
	/// Shows only the topmost non-null transition and hides the rest. Each one is placed half an
	/// interval behind the panel at its own depth.
	/// </summary>
	private void UpdateBackgroundTransition() {
		bool isTop = true;
		for (int i = this.transitionStack.Count - 1; i >= 0; i--) {
			UITransition t = this.transitionStack[i];
			if (t != null) {
				if (isTop) {
					if (!t.gameObject.activeSelf)
						t.gameObject.SetActive(true);
					isTop = false;
				} else {
					if (t.gameObject.activeSelf)
						t.gameObject.SetActive(false);
				}
				float z = -i * GUIZInterval + GUIZInterval * 0.5f + GUIZBase;
				Vector3 pos = t.transform.localPosition;
				pos.z = z;
				t.transform.localPosition = pos;
			}
		}
	}

	/// <summary>
	/// A pending buffered open is cancelled instead of closing anything, provided gui_id is
	/// GUI_NULL or matches it. Otherwise the top panel is closed only if it matches gui_id, or
	/// unconditionally when gui_id is GUI_NULL.
	/// </summary>
	public void CloseUIPanel(eGUI_Id gui_id = eGUI_Id.GUI_NULL, eGUI_Control gui_control = eGUI_Control.GUI_NORMAL, bool allowQueuedClose = true) {
		if (panelOpenBuffer.Count > 0) {
			int panelOpenBufferCount = panelOpenBuffer.Count;
			UIPanel panel = panelOpenBuffer [panelOpenBufferCount - 1].panel;
			if (gui_id != eGUI_Id.GUI_NULL && panel.GUI_Id != gui_id)
				return;
			panelOpenBuffer.RemoveAt (panelOpenBufferCount - 1);
			return;
		}

		// During a transition the close is queued, unless allowQueuedClose is false, in which case
		// it is dropped.
		if (isPanelTransitionPlaying) {
			if (allowQueuedClose)
				panelCloseQueue.Add(new UIPanelBufferItem() { panelId = gui_id, control = gui_control });
			return;
		}

		if (panelStack.Count == 0)
			return;
		
		UIPanel topPanel = panelStack.Peek();
		if (topPanel == null)
			return;
		
		if (gui_id != eGUI_Id.GUI_NULL && topPanel.GUI_Id != gui_id)
			return;
		
		StartCoroutine(UIPanelCloseTransition(topPanel, gui_control));
	}

	/// <summary>
	/// Order matters: the transition in, then the previous top losing focus, then popping or
	/// purging. Next the transitions are synced to the new depth, and the panel is parented, pushed
	/// and focused. Only after the panel's own transition finishes does the flag clear.
	/// </summary>
	private IEnumerator UIPanelOpenTransition(UIPanel top_panel, eGUI_Control gui_control, UITransition trans_ui) {
		isPanelTransitionPlaying = true;
		if (!top_panel.mutePanelSfx)
			AudioUtils.FireCustomEvent("PanelOpen");
		// Waits for the background transition to reach done before the previous panel is touched.
		if (trans_ui != null) {
			StartBackgroundTransition(trans_ui);
			while (trans_ui.curState != UITransition.State.done)
				yield return null;
		}
		
		if (panelStack.Count > 0) {
			UIPanel pre_panel = panelStack.Peek();
			pre_panel.OnLoseFocus(gui_control == eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
			while (pre_panel.isTransitionPlaying)
				yield return null;
			// The previous panel is popped only after its focus-loss transition ends.
			if (gui_control == eGUI_Control.GUI_PURGE_PREVIOUS) {
				PopUIPanel();
			}
		}

		if (gui_control == eGUI_Control.GUI_PURGE_ALL)
			PurgePanelStack();

		// Pads or trims transitionStack to the current depth, so the Add below lands at the new
		// panel's index.
		SyncBackgroundTransition(panelStack.Count);
		
		// Parented under the container for the depth it is about to take, i.e. the current stack
		// count.
		Transform parent_trans = GetPriorityTransform(top_panel.screenAnchor);
		top_panel.transform.parent = parent_trans;
		top_panel.transform.localPosition = Vector3.zero;
		top_panel.SetParentTransitionPos(true);
		top_panel.SetActive(false);
		panelStack.Push(top_panel);
		top_panel.OnPushed ();
		// A null transition is added too, which keeps the list aligned with the stack.
		transitionStack.Add(trans_ui);
		
		UpdateBackgroundTransition();
		UpdateGUIBackground();
		top_panel.OnFocus();

		while (top_panel.isTransitionPlaying)
			yield return null;

		RefreshCache ();
		
		isPanelTransitionPlaying = false;
		
		yield return null;
	}
	
	/// <summary>
	/// Mirrors the open sequence: unfocus, pop, remove the matching transition and play it out.
	/// Then, with the purge controls, the panel below is also popped or the whole stack is purged,
	/// and the new top is focused.
	/// </summary>
	private IEnumerator UIPanelCloseTransition(UIPanel top_panel, eGUI_Control gui_control) {
		isPanelTransitionPlaying = true;
		top_panel.OnLoseFocus(false);
		while (top_panel.isTransitionPlaying)
			yield return null;
		// Popping comes before the transition removal so the two stacks shrink together.
		PopUIPanel();
		if (!top_panel.mutePanelSfx)
			AudioUtils.FireCustomEvent("PanelClose");

		UITransition trans_ui = null;
		int transition_count = transitionStack.Count;
		if (transition_count > 0) {
			trans_ui = transitionStack[transition_count - 1];
			transitionStack.RemoveAt(transition_count - 1);
		}
		
		// sync transition count to the stack count
		if(gui_control == eGUI_Control.GUI_PURGE_PREVIOUS)
			SyncBackgroundTransition(panelStack.Count - 1);
		// The sync also destroys the transitions of panels about to be purged.
		if(gui_control == eGUI_Control.GUI_PURGE_ALL)
			SyncBackgroundTransition(0);
		
		UpdateBackgroundTransition();
		
		// The removed transition plays out before it is destroyed.
		if (trans_ui != null) {
			trans_ui.SetState(UITransition.State.transitionOut);
			while (trans_ui.curState != UITransition.State.done)
				yield return null;
			Destroy(trans_ui.gameObject);
		}
		
		if (gui_control == eGUI_Control.GUI_PURGE_PREVIOUS && panelStack.Count > 0) {
			UIPanel next_panel = panelStack.Peek();
			if (next_panel.gameObject.activeSelf) {
				next_panel.OnPreClose();
				next_panel.OnClose();
				next_panel.SetActive(false);
			}
			PopUIPanel();
		}

		if (gui_control == eGUI_Control.GUI_PURGE_ALL) {
			PurgePanelStack();
		}
		
		// The revealed panel is focused and awaited before the flag clears, which keeps queued
		// requests waiting.
		if (panelStack.Count > 0) {
			UIPanel next_panel = panelStack.Peek();
			next_panel.OnFocus();
			while (next_panel.isTransitionPlaying)
				yield return null;
		}

		UpdateGUIBackground();

		RefreshCache ();

		isPanelTransitionPlaying = false;
		
		yield return null;
	}
	
	/// <summary>
	/// Swaps panel_1 for a new panel_2 at the same depth without transitions. While a transition
	/// plays, the swap is queued, and a later swap for the same panel_1 overwrites the target of
	/// the earlier one.
	/// </summary>
	public UIPanel ReplaceUIPanel(eGUI_Id panel_1_id, eGUI_Id panel_2_id, Action<UIPanel, UIPanel> func = null) {
		if (panel_2_id == eGUI_Id.GUI_NULL) {
			return null;
		}

		if (isPanelTransitionPlaying) {
			UIPanelBufferItem item = panelReplaceQueue.Find(_item => _item.panelId == panel_1_id);
			if (item != null)
				item.replacePanelId = panel_2_id;
			else
				panelReplaceQueue.Add(new UIPanelBufferItem() { panelId = panel_1_id, replacePanelId = panel_2_id });
			return null;
		}

		// Checked after the queueing branch, so an identical pair can still be queued and is
		// rejected later.
		if (panel_1_id == panel_2_id) {
			return null;
		}

		UIPanel panel_1 = GetPanelInStack(panel_1_id);

		if (panel_1 == null)
			return null;		

		UIPanel panel_2 = CreateUIPanel(panel_2_id);
		if (panel_2 == null)
			return null;
		
		if (func != null)
			func(panel_1, panel_2);

		// panel_2 inherits panel_1's priority container and its active state.
		bool target_panel_active = panel_1.gameObject.activeSelf;
		Transform parent_trans = panel_1.transform.parent;

		panel_2.transform.parent = parent_trans;
		panel_2.transform.localPosition = Vector3.zero;
		
		// Panels above panel_1 are popped with a plain Pop, so they are neither notified nor
		// destroyed. They are kept bottom-to-top by inserting at index 0, and pushed back in that
		// order.
		List<UIPanel> tmp_list = new List<UIPanel>();
		while (panelStack.Count > 0)
		{
			UIPanel top = panelStack.Peek();
			if (top == panel_1) {
				if (top.gameObject.activeSelf) {
					top.OnPreClose();
					top.OnClose();
					top.SetActive(false);
				}
				PopUIPanel();
				break;
			}
			
			tmp_list.Insert(0, top);
			panelStack.Pop();
		}
		
		// transitionStack is not changed, so panel_2 takes over panel_1's transition slot.
		panelStack.Push(panel_2);
		panel_2.OnPushed ();
		panel_2.SetActive(target_panel_active);
		if(target_panel_active) {
			panel_2.OnPreShow();
			panel_2.OnShow();
		}
		for (int i = 0; i < tmp_list.Count; i++)
			panelStack.Push(tmp_list[i]);


		RefreshCache ();
		
		return panel_2;
	}

	/// <summary>
	/// Closes active panels before popping them, top first, until the stack is empty.
	/// </summary>
	private void PurgePanelStack() {
		while (panelStack.Count > 0)
		{
			UIPanel top = panelStack.Peek();
			if (top.gameObject.activeSelf) {
				top.OnPreClose();
				top.OnClose();
				top.SetActive(false);
			}
			PopUIPanel();
		}
	}

	/// <summary>
	/// Detaches the panel and destroys it unless it is preloaded. An asset-unload operation starts
	/// on every pop.
	/// </summary>
	private void PopUIPanel() {
		UIPanel p = panelStack.Pop();
		p.OnPopped ();
		p.transform.parent = null;
		if (!IsUIPanelPreloaded (p.GUI_Id))
			Destroy (p.gameObject);
		unloadUnusedObjectOp = Resources.UnloadUnusedAssets();
	}
	
	public bool IsUIPanelPreloaded(eGUI_Id gui_id) {
		int guiid_int = (int)gui_id;
		return (this.preloadPanels[guiid_int]) != null;
	}

	public UIPanel GetUIPanelPreload(eGUI_Id gui_id) {
		int guiid_int = (int)gui_id;

		UIPanel p = this.preloadPanels [guiid_int];
		if (p != null)
			return p;

		return null;
	}

	/// <summary>
	/// True while a transition runs or when panels are stacked, buffered or queued. Pending closes
	/// and replaces do not count.
	/// </summary>
	public bool HasPanelOpen() {
		return isPanelTransitionPlaying || panelStack.Count != 0 || panelOpenBuffer.Count != 0 || panelOpenQueue.Count != 0;
	}
	
	public UIPanel GetPanelInStack(eGUI_Id gui_id) {
		foreach (UIPanel panel in panelStack) {
			if (panel.GUI_Id == gui_id)
				return panel;
		}
		
		return null;
	}

	/// <summary>
	/// Searches the stack, then buffered opens, then queued opens.
	/// </summary>
	public UIPanel GetUIPanel(eGUI_Id gui_id) {
		UIPanel p = GetPanelInStack(gui_id);
		if (p != null)
			return p;
		
		UIPanelBufferItem item = panelOpenBuffer.Find(_item => _item.panel.GUI_Id == gui_id);
		if (item != null)
			return item.panel;
		
		item = panelOpenQueue.Find(_item => _item.panel.GUI_Id == gui_id);
		if (item != null)
			return item.panel;
		
		return null;
	}

	/// <summary>
	/// Preloaded instances are kept in preloadPanels, handed out by CreateUIPanel, and survive
	/// PopUIPanel.
	/// </summary>
	public UIPanel PreloadUIPanel(eGUI_Id gui_id)
	{
		int guiid_int = (int)gui_id;
		
		UIPanel p = this.preloadPanels [guiid_int];
		if (null == p) {
			p = this.InstantiateUIPanel (gui_id);
			p.transform.parent = null;
			p.transform.localPosition = Vector3.zero;
			this.preloadPanels [guiid_int] = p;

			p.Load();
			p.SetActive (false);
		}

		return p;
	}

	/// <summary>
	/// Loads the prefab from "UI/" plus the name registered for the id in the name table, and
	/// stamps the id on the new panel.
	/// </summary>
	private UIPanel InstantiateUIPanel(eGUI_Id gui_id) {
		string gui_name = this.allGuiNames [(int)gui_id];
		GameObject gui_go = Resources.Load ("UI/" + gui_name) as GameObject;
		GameObject p = Instantiate (gui_go) as GameObject;

		UIPanel panel = p.GetComponent<UIPanel> ();
		panel.GUI_Id = gui_id;

		return panel;
	}

	/// <summary>
	/// Returns the container for the next stack depth under the given anchor, creating any missing
	/// ones. For example, at depth 2 with one container, _Priority_1 and _Priority_2 are made, and
	/// index 2 is returned at z = -2 × interval + base.
	/// </summary>
	private Transform GetPriorityTransform(Anchor anchor) {
		int panelCount = this.panelStack.Count;
		List<Transform> tList = this.priorityContainers [(int)anchor];
		int containerCount = tList.Count;
		if (containerCount < panelCount + 1) {
			Transform parent = this.screenAnchors [(int)anchor];
			for (int i = containerCount; i < panelCount + 1; i++) {
				GameObject go = new GameObject("_Priority_" + i);
				go.transform.parent = parent;
				go.transform.localPosition = new Vector3(0, 0, -i * GUIZInterval + GUIZBase);
				tList.Add(go.transform);
			}
		}
		// The z and scale are reset on every use in case they were moved.
		Transform ret = tList[panelCount];
		ret.localPosition = new Vector3(0, 0, -panelCount * GUIZInterval + GUIZBase);
		ret.localScale = Vector3.one;
		return ret;
	}

	public UILunchBox GetUILunchBox() {
		UIPanel panel = Instance.GetPanelInStack (eGUI_Id.GUI_LUNCH_BOX);
		return panel as UILunchBox;
	}

	/// <summary>
	/// Opens the panel with a named background transition, which is pushed 1500 from the camera
	/// when it is a package transition, and starts two music clips in sequence.
	/// </summary>
	public UILunchBox OpenUILunchBox(eGUI_Control gui_control = eGUI_Control.GUI_NORMAL, Action<UIPanel> func = null) {
		UILunchBox lunchbox = Instance.OpenUIPanel (eGUI_Id.GUI_LUNCH_BOX, gui_control, func, "TransitionCircleTeethWhite", transition => {
			UITransitionPackage package = transition as UITransitionPackage;
			if (package != null)
				package.zOffsetFromCam = 1500.0f;
		}) as UILunchBox;
		AudioUtils.PlayInSequence (true, "BGM_BOX_BENTO_00", "BGM_BOX_BENTO_01");
		return lunchbox;
	}

	/// <summary>
	/// Converts the last touch position to world space through the fluid UI camera, with z
	/// flattened to 0.
	/// </summary>
	public Vector3 GetUILastPosition() {
		FluidUICamera uiCam = FluidUICamera.GetFluidUICamera();
		Camera cam= uiCam.gameObject.GetComponent<Camera>();
		Vector3 filtered_pos = cam.ScreenToWorldPoint(lastPos);
		filtered_pos.z = 0;
		return filtered_pos;
	}
	
	/// <summary>
	/// Pads transitionStack with nulls up to stack_count, then destroys and removes entries above
	/// it. For example, 5 entries synced to 3 destroys indices 4 and 3.
	/// </summary>
	private void SyncBackgroundTransition(int stack_count) {
		if (stack_count <= 0)
			stack_count = 0;
		for (int i = transitionStack.Count; i < stack_count; i++) {
			transitionStack.Add(null);
		}
		for (int i = transitionStack.Count - 1; i >= stack_count; i--) {
			UITransition transition = transitionStack[i];
			if (transition != null) {
				Destroy(transition.gameObject);
			}
			transitionStack.RemoveAt(i);
		}
	}

	/// <summary>
	/// Returns the topmost non-null transition, or null.
	/// </summary>
	public UITransition GetCurrentBackgroundTransition() {
		for (int i = transitionStack.Count - 1; i >= 0; i--) {
			UITransition transition = transitionStack[i];
			if (transition != null) {
				return transition;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns null for an empty name, a missing prefab or a prefab without UITransition. A created
	/// transition stays inactive and unparented until StartBackgroundTransition runs.
	/// </summary>
	private UITransition CreateBackgroundTransition(string transitionName) {
		if(string.IsNullOrEmpty(transitionName))
			return null;
		UITransition uit = null;
		GameObject transitionPrefab = Resources.Load("UI/Transition/" + transitionName) as GameObject;
		if(transitionPrefab == null)
			return null;
		GameObject transitionObject = Instantiate(transitionPrefab) as GameObject;
		uit = transitionObject.GetComponent<UITransition>();
		if(uit == null)
			return null;
		transitionObject.transform.parent = null;
		transitionObject.SetActive(false);
		return uit;
	}

	private void StartBackgroundTransition(UITransition BackgroundTransition) {
		if (BackgroundTransition == null)
			return;
		int panel_count = this.panelStack.Count;
		BackgroundTransition.transform.gameObject.SetActive(true);
		// Placed half an interval behind the depth the incoming panel will take.
		BackgroundTransition.transform.localPosition = new Vector3(0, 0, -panel_count * GUIZInterval + GUIZInterval * 0.5f + GUIZBase);

		BackgroundTransition.OnCreated ();
		BackgroundTransition.SetState (UITransition.State.transitionIn);
	}

	/// <summary>
	/// The z of the next free stack level. For example, with two panels open: -400 + base.
	/// </summary>
	public float GetTopZValue() {
		return -this.panelStack.Count * GUIZInterval + GUIZBase;
	}

	public bool EnableInputFocusRect { get; set; }
	public Transform inputFocusTransform { get; set; }
	public Vector2 inputFocusSize { get; set; }

	/// <summary>
	/// Enables the focus rect used by HitTest, a w × h box centred on the transform's world
	/// position.
	/// </summary>
	public void SetInputFocusRect (Transform trans, float w, float h) {
		EnableInputFocusRect = true;
		inputFocusTransform = trans;
		inputFocusSize = new Vector2 (w, h);
	}
}
