/*
 * Shows which block will drop next, in two ways. Add, Dequeue and RemoveAll feed a list of icons
 * that Arrange stacks. Tick reads the two queues given to Register and then does one of three
 * things: it parents the next block under the icon with an arrow, shows a screen arrow hint, or
 * hides both arrows. Initialize subscribes to orientation changes so the screen arrow never sits
 * above the HUD's top anchor.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;

public class UIIncomingBlockIcon : MonoBehaviour
{
    public Transform icon;
    public GameObject arrow;
    public GameObject screenArrow;

    private List<IconObject> iconQueue;

    // secondary 와 함께 사용하며 incoming block 의 다음 순서의 블록을 찾는데 사용
    private Queue<Block> primary;

    // primary 가 소마된 이후에 다음 순서의 블록을 표시하는데 사용
    private Queue<Block> secondary;
    /// <summary>
    /// Reused rather than replaced: SourceBlock lets SetNextToDrop skip a block it already shows,
    /// and clearing it forces the next block to be set up again.
    /// </summary>
    private IconObject nextToDrop;

    private void Awake()
    {
        iconQueue = new List<IconObject>();
        nextToDrop = new IconObject();
    }

    public void Initialize()
    {
        FluidUICamera.GetFluidUICamera().onOrientationChange += OnOrientationChanged;
        // Called once with Unknown so the screen arrow is clamped right away, not only at the
        // first rotation.
        OnOrientationChanged(DeviceOrientation.Unknown);
    }

    public void Register(Queue<Block> incoming, Queue<Block> editor)
    {
        primary = incoming;
        secondary = editor;
    }

    public void Add(Block block)
    {
        GameObject icon = null;
        // The block's own GameObject is reparented and reset to unit scale at the icon origin, and
        // Arrange then spreads it by its list index.
        icon = block.gameObject;
        icon.transform.parent = this.icon;
        icon.transform.localScale = Vector3.one;
        icon.transform.localPosition = Vector3.zero;
        icon.SetActive(true);

        iconQueue.Add(new IconObject() { ObjectTransform = icon.transform, SourceBlock = block });
        arrow.SetActive(true);
        Arrange();
    }

    public void RemoveAll(BlockType blockType)
    {
        // Drops every queued icon of that type and restacks the rest; the removed objects are left
        // where they are.
        iconQueue.RemoveAll(e => e.SourceBlock.Type == blockType);
        Arrange();
    }

    public void SetIconActive(bool isActive)
    {
        if (icon.gameObject.activeSelf != isActive)
        {
            icon.gameObject.SetActive(isActive);
        }
    }

    public void Tick(float dt)
    {
        // The incoming queue takes priority, and its head is shown without being removed.
        if (primary != null && primary.Count > 0)
        {
            SetNextToDrop(primary.Peek());
            return;
        }

        if (secondary != null)
        {
            // editor mode
            int editorQueueCount = 0;
            // Only the first non-jet block decides. As the first entry it is shown directly;
            // behind one or more jets, as in [jet, red], its count is 2 and only the screen hint
            // appears. An empty or all-jet queue falls through to ClearAllIcons.
            foreach (Block b in secondary)
            {
                ++editorQueueCount;

                // jet은 화면에 표시된지 않는다
                if (b.Type == BlockType.BTY_JET_PAINT)
                {
                    // draw nothing...
                    continue;
                }
                else if (editorQueueCount == 1)
                {
                    SetNextToDrop(b);
                }
                else
                {
                    SetHintIncoming();
                }

                return;
            }
        }

        ClearAllIcons();
    }

    private void ClearAllIcons()
    {
        arrow.SetActive(false);
        screenArrow.SetActive(false);
    }

    public void Reset()
    {
        ClearAllIcons();

        nextToDrop.ObjectTransform = null;
        nextToDrop.SourceBlock = null;
    }

    private void SetHintIncoming()
    {
        // When the hint is already showing, returning here avoids clearing nextToDrop on every
        // tick.
        if (screenArrow.activeSelf)
        {
            return;
        }

        nextToDrop.ObjectTransform = null;
        nextToDrop.SourceBlock = null;
        screenArrow.SetActive(true);
        arrow.SetActive(false);
    }

    private void SetNextToDrop(Block block)
    {
        // If this is the same block as on the last tick, the reparenting work is skipped.
        if (nextToDrop.SourceBlock == block)
        {
            return;
        }

        GameObject icon = null;
        icon = block.gameObject;
        icon.transform.parent = this.icon;
        icon.transform.localScale = Vector3.one;
        icon.transform.localPosition = Vector3.zero;
        icon.SetActive(true);
        arrow.SetActive(true);

        nextToDrop.ObjectTransform = icon.transform;
        nextToDrop.SourceBlock = block;
        screenArrow.SetActive(false);
    }

    public void Dequeue()
    {
        if (iconQueue.Count == 0)
        {
            return;
        }

        var first = iconQueue[0];
        iconQueue.RemoveAt(0);
        // Only the removed icon's scale is reset; the remaining icons are restacked.
        first.ObjectTransform.localScale = Vector3.one;

        if (iconQueue.Count == 0)
        {
            arrow.SetActive(false);
        }

        Arrange();
    }

    private void Arrange()
    {
        for (int i = 0; i < iconQueue.Count; ++i)
        {
            IconObject queuedIcon = iconQueue[i];
            // Offset along all three axes: index 0 sits at the origin, 1 at (40, 40, 40), and 2 at
            // (80, 80, 80).
            queuedIcon.ObjectTransform.localPosition = Vector3.one * (i * 40.0f);
        }
    }

    private void OnOrientationChanged(DeviceOrientation orientation)
    {
        // Clamps the screen arrow's world y down to the HUD top anchor; an arrow already below it
        // is left alone.
        if (screenArrow.transform.position.y > Hud.Instance.topAnchor.transform.position.y)
        {
            var position = screenArrow.transform.position;
            position.y = Hud.Instance.topAnchor.transform.position.y;
            screenArrow.transform.position = position;
        }
    }

    private class IconObject
    {
        public Transform ObjectTransform { get; set; }
        public Block SourceBlock { get; set; }
    }
}
