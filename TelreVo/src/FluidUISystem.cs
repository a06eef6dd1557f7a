/*
 * Lays out UI panels for each device orientation from a layout asset loaded from Resources. On
 * Start, FluidUIPanel caches the children named after each Anchor value, collects the anchors'
 * direct children tagged "FluidUI" as roots, loads the asset and subscribes to the camera's
 * orientation event. On each new orientation it finds the matching Configuration and walks every
 * root recursively. It matches each node by a dotted path key plus a same-name index, then
 * reparents it to an anchor, sets its local transform and runs custom hooks before and after its
 * children. Configuration also offers static comparisons of two element lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Holds one orientation's element transforms, where an element is identified by the pair of key
/// and index rather than by key alone.
/// </summary>
[System.Serializable]
public class Configuration
{
    public DeviceOrientation orientation;
    public List<ElementTransform> elements;

    public Configuration()
    {
        elements = new List<ElementTransform>();
    }

    /// <summary>
    /// Appends to add_eles the elements of curConfig whose key and index pair is absent from
    /// otherConfig, and to delete_eles the elements of otherConfig absent from curConfig. Neither
    /// output list is cleared first, and each lookup is a linear Find, so cost grows with the
    /// product of the two counts.
    /// </summary>
    public static void GetDifference(Configuration curConfig, Configuration otherConfig, List<ElementTransform> add_eles, List<ElementTransform> delete_eles)
    {
        foreach (var ele in curConfig.elements)
        {
            if (otherConfig.elements.Find(
                                    e => e.key == ele.key && e.index == ele.index
                                ) == null)
                add_eles.Add(ele);
        }

        foreach (var ele in otherConfig.elements)
        {
            if (curConfig.elements.Find(
                                    e => e.key == ele.key && e.index == ele.index
                                ) == null)
                delete_eles.Add(ele);
        }
    }

    /// <summary>
    /// Returns true as soon as an element of curConfig is missing from otherConfig or differs in
    /// offset, rotation, scale or anchor index. Elements present only in otherConfig and custom
    /// properties are not compared.
    /// </summary>
    public static bool IsTransformChanged(Configuration curConfig, Configuration otherConfig)
    {
        foreach (var ele in curConfig.elements)
        {
            var otherEle = otherConfig.elements.Find(
                                    e => e.key == ele.key && e.index == ele.index
                                );
            if (otherEle == null || otherEle.localOffset != ele.localOffset ||
                    otherEle.rotation != ele.rotation ||
                    otherEle.scale != ele.scale ||
                    otherEle.anchorIndex != ele.anchorIndex)
                return true;
        }

        return false;
    }
};

/// <summary>
/// Fluid센터의 좌표계 시스템
/// </summary>
public class FluidUIPanel : MonoBehaviour
{
    /// <summary>
    /// Loaded lazily by LoadLayout and cleared on destroy; it stays null when no asset matches the
    /// panel name, which turns orientation changes into no-ops.
    /// </summary>
    FluidUILayout                   layouts;

    /// <summary>
    /// Transforms skipped, together with their whole subtree, by the recursive layout walk, in
    /// addition to objects tagged ExcludeFluidUI.
    /// </summary>
    public List<Transform>          exludes = new List<Transform>();

    /// <summary>
    /// Set by ApplyLayout to the applied configuration's orientation; OnOrientationChanged compares
    /// against it to skip reapplying, so a request for the enum's default value before any layout
    /// is applied is also skipped.
    /// </summary>
    public DeviceOrientation        loadedOrientation { get; private set; }

    /// <summary>
    /// Indexed by (int)Anchor; an element's anchorIndex selects its new parent from this array.
    /// </summary>
    Transform[]                     cachedAnchorTransforms;
    List<Transform>                 includeRoots;

    public delegate void OrientationChangedEventHandler(DeviceOrientation orientation);
    public event OrientationChangedEventHandler OrientationChangedEvent;

    /// <summary>
    /// Anchors and roots are cached before subscribing, and removing the handler before adding it
    /// keeps it registered once. The direct call applies the camera's current orientation
    /// immediately instead of waiting for the next change.
    /// </summary>
    void Start()
    {
        cachedAnchorTransforms = GetAnchorTransforms();
        includeRoots = FindIncludeRoots();

        LoadLayout();

        var fluidCamera = FluidUICamera.GetFluidUICamera();
        if (fluidCamera != null)
        {
            fluidCamera.onOrientationChange -= OnOrientationChanged;
            fluidCamera.onOrientationChange += OnOrientationChanged;
            OnOrientationChanged(fluidCamera.currentOrientation);
        }
    }

    /// <summary>
    /// Unsubscribing here stops the camera from invoking the handler on a destroyed panel.
    /// </summary>
    void OnDestroy()
    {
        var fluidCamera = FluidUICamera.GetFluidUICamera();
        if (fluidCamera != null)
        {
            fluidCamera.onOrientationChange -= OnOrientationChanged;
        }
        layouts = null;
    }

    /// <summary>
    /// The asset name comes from the GameObject name, so an instance named "Shop(Clone)" loads
    /// "_layouts_Shop". A failed load leaves layouts null and is retried on the next call.
    /// </summary>
    public void LoadLayout()
    {
        if (layouts == null)
        {
            string filename = "_layouts_" + name;
            filename = filename.Replace("(Clone)", String.Empty);
            layouts = Resources.Load<FluidUILayout>(filename);
        }
    }

    /// <summary>
    /// Loads the layout if needed, ignores an orientation equal to the one already applied, applies
    /// the matching configuration and then raises OrientationChangedEvent.
    /// </summary>
    public void OnOrientationChanged(DeviceOrientation ort)
    {
        LoadLayout();
        if (layouts == null)
        {
            return;
        }

        if (loadedOrientation == ort)
        {
            return;
        }

        // Layout file에 설정된 모든 transform 값을 사용해야 하므로 연산후 즉시 uipanel들을 업데이트 해줍니다.
        var layout = layouts.config.Find(e => e.orientation == ort);

        // These caches are rebuilt here when this handler runs before Start has filled them.
        if (cachedAnchorTransforms == null)
        {
            cachedAnchorTransforms = GetAnchorTransforms();
        }

        if (includeRoots == null)
        {
            includeRoots = FindIncludeRoots();
        }

        // When no configuration matches ort, layout is null and ApplyLayout returns early, so
        // loadedOrientation keeps its old value while the event below still fires.
        ApplyLayout(layout, includeRoots, cachedAnchorTransforms);

        if (OrientationChangedEvent != null)
        {
            OrientationChangedEvent(ort);
        }
    }

    /// <summary>
    /// The tag check comes first; otherwise the node is compared by reference against each entry of
    /// exludes.
    /// </summary>
    bool IsExcluded(Transform node)
    {
        if (node != null && node.tag == "ExcludeFluidUI")
            return true;

        if (exludes == null)
            return false;

        foreach (var ex in exludes)
        {
            if (ex == node)
                return true;
        }

        return false;
    }

    /// <summary>
    /// For each child, counts the earlier siblings with the same name. Children named A, B, A, A
    /// give 0, 0, 1, 2, and this index together with the dotted key tells same-named siblings
    /// apart; the nested loop is quadratic in the child count.
    /// </summary>
    public static List<int> GetSameNameIndexArray(Transform ele)
    {
        int childCount = ele.childCount;
        List<int> ret = new List<int>(); // same name index

        for (int i = 0; i < childCount; ++i)
        {
            Transform target = ele.GetChild(i);

            int index = 0;
            for (int j = 0; j < i; ++j)
            {
                Transform comp_target = ele.GetChild(j);
                if (target.name == comp_target.name)
                    index++;
            }

            ret.Add(index);
        }

        return ret;
    }


    /// <summary>
    /// Builds the key from the parent path, so a root "Top" with child "Icon" gives "Top.Icon".
    /// When no element matches, it returns before visiting children, so descendants of an unlisted
    /// node are never laid out.
    /// </summary>
    void ApplyLayout(Transform element, Configuration config, string parent, int index, Transform[] cachedAnchorTransforms)
    {
        if (IsExcluded(element))
            return;

        string elementName;

        if (!string.IsNullOrEmpty(parent))
        {
            elementName = parent + "." + element.name;
        }
        else
        {
            elementName = element.name;
        }

        ElementTransform eleTransform = config.elements.Find(e => (e.key == elementName) && (e.index == index));

        if (eleTransform == null)
        {
            return;
        }

        // 앵커 
        // 앵커의 변경이 있으면
        // 변경 후 위치, 회전, 스케일 적용

        if (eleTransform.anchorIndex >= 0)
        {
            // A negative anchorIndex keeps the current parent, and any other index must be below
            // the array's length of 9.
            var anchor = cachedAnchorTransforms[eleTransform.anchorIndex];

            if (element.parent != anchor)
            {
                element.parent = anchor;
            }
        }

        // Rotation is stored as Euler angles and converted here; these local values are set after
        // any reparenting, so they are relative to the new anchor.
        element.localPosition = eleTransform.localOffset;
        element.localRotation = Quaternion.Euler(eleTransform.rotation);
        element.localScale = eleTransform.scale;

        if (eleTransform.custom != null)
        {
            foreach (var prop in eleTransform.custom)
            {
                ApplyCustomProperty(prop, element.gameObject);
            }
        }

        // Same-name indexes and the child list are captured before recursing, because a child's
        // layout may reparent it to an anchor and shift GetChild positions during the loop.
        List<int> same_name_indexes = GetSameNameIndexArray(element);
        List<Transform> children = new List<Transform>();
        for (int i = 0; i < element.childCount; ++i)
            children.Add(element.GetChild(i));
        for (int i = 0; i < children.Count; ++i)
        {
            var child = children[i];
            ApplyLayout(child, config, elementName, same_name_indexes[i], cachedAnchorTransforms);
        }

        // After-hierarchy hooks run once every descendant is laid out, so components see their
        // children's final transforms.
        if (eleTransform.custom != null)
        {
            foreach (var prop in eleTransform.custom)
            {
                ApplyCustomPropertyAfterHierarchy(prop, element.gameObject);
            }
        }
    }

    // apply layout
    void ApplyLayout(Configuration config, List<Transform> include_transforms, Transform[] cachedAnchorTransforms)
    {
        // Records the orientation before walking the roots; each root starts with an empty parent
        // path and index 0, and null roots are skipped.
        if (config == null)
        {
            return;
        }

        loadedOrientation = config.orientation;

        for (int i = 0; i < include_transforms.Count; ++i)
        {
            var inc = include_transforms[i];

            if (inc == null)
                continue;
            ApplyLayout(inc, config, string.Empty, 0, cachedAnchorTransforms);
        }
    }

    // Apply Custom Property -- before hierarchy
    void ApplyCustomProperty(CustomElementProperty prop, GameObject eleObj)
    {
        // Hooks run before the element's children are laid out; genericVector.x above 0.5 is read
        // as true.
        switch (prop.id)
        {
            case CustomElementProperty.Property.exSprite_CustomSize:
                break;

            case CustomElementProperty.Property.uiBorderFullScreen_Rotated:
                var spr = eleObj.GetComponent<ex3DSprite>();
                // Without an ex3DSprite the method returns without touching UIBorderFullscreen.
                if (spr == null)
                    return;
                var borderEle = eleObj.GetComponent<UIBorderFullscreen>();
                if (borderEle != null)
                {
                    borderEle.isRotated = prop.genericVector.x > 0.5f ? true : false;
                    //relationMargin 값이 변경 되었으니 다시 맞춰줌
                    borderEle.Refresh();
                }
                break;

            case CustomElementProperty.Property.uiEntity_OrientationChanged:
                if (Application.isPlaying == true)
                {
                    var lunchbox = eleObj.GetComponent<UILunchBox_ElementPair>();
                    if (lunchbox != null)
                    {
                        lunchbox.OnOrientationChanged();
                    }
                }
                break;

            case CustomElementProperty.Property.uiGrid_VerticalAligned:
                var grid = eleObj.GetComponent<UIGrid>();
                if (grid != null)
                {
                    var verticalAligned = prop.genericVector.x > 0.5f ? true : false;
                    // hasChanged tells the scroll view whether the axis flipped; the scroll axes
                    // are set even outside play mode, but the grid refresh runs only while
                    // playing.
                    var hasChanged = !(verticalAligned == grid.verticalAligned);
                    grid.verticalAligned = verticalAligned;
                    var sv = eleObj.GetComponent<UIScrollView>();
                    if (sv != null)
                    {
                        sv.vScroll = grid.verticalAligned;
                        sv.hScroll = !grid.verticalAligned;
                    }

                    if (Application.isPlaying)
                    {
                        grid.OnOrientationChanged();
                        if (sv != null)
                            sv.RotateCurrentPos(hasChanged);
                        grid.SetDirty();
                    }
                }
                break;
        }
    }

    // Apply Custom Property -- after hierarchy
    void ApplyCustomPropertyAfterHierarchy(CustomElementProperty prop, GameObject eleObj)
    {
        // Runs only for uiEntity_OrientationChanged and only in play mode. After the lunchbox,
        // only the first found of fever bar, score progress and skill bar is notified, because
        // each match returns.
        switch (prop.id)
        {
            case CustomElementProperty.Property.uiEntity_OrientationChanged:
                if (Application.isPlaying == true)
                {
                    var lunchbox = eleObj.GetComponent<UILunchBox_ElementPair>();
                    if (lunchbox != null)
                    {
                        lunchbox.OnOrientationChangedAfterHierarchy();
                    }

                    var fever = eleObj.GetComponent<TelreVo.HudFeverBar>();
                    if (fever != null)
                    {
                        fever.OnChanged(0);
                        return;
                    }

                    var scoreProgress = eleObj.GetComponent<HudScoreProgress>();
                    if (scoreProgress != null)
                    {
                        scoreProgress.OnOrientationChanged();
                        return;
                    }

                    var skillbar = eleObj.GetComponent<TelreVo.HudSkillBar>();
                    if (skillbar != null)
                    {
                        skillbar.OnOrientationChanged();
                        return;
                    }

                }

                break;
        }

    }


    /// <summary>
    /// Each Anchor value must lie in 0 to 8 to fit the 9-slot array; an anchor with no child of
    /// that name leaves a null slot.
    /// </summary>
    public Transform[] GetAnchorTransforms()
    {
        Transform[] cachedAnchorTransforms = new Transform[9];

        var all_anchor_transforms = Enum.GetValues(typeof(Anchor)) as Anchor[];

        foreach (var anchor in all_anchor_transforms)
        {
            string anchorName = anchor.ToString();
            cachedAnchorTransforms[(int)anchor] = transform.FindChild(anchorName);
        }

        return cachedAnchorTransforms;
    }

    /// <summary>
    /// Recomputes the anchors instead of reading the cache, and collects only direct children
    /// tagged "FluidUI", in anchor order.
    /// </summary>
    public List<Transform> FindIncludeRoots()
    {
        var roots = new List<Transform>();
        Transform[] cachedAnchorTransforms = GetAnchorTransforms();

        foreach (var anchor in cachedAnchorTransforms)
        {
            if (anchor == null)
                continue;

            foreach (Transform child in anchor)
            {
                if (child.gameObject.tag == "FluidUI")
                {
                    roots.Add(child);
                }
            }
        }

        return roots;
    }
}
