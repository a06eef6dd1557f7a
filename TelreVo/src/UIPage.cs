/*
 * Tabbed panel. It clones the pageButton template once per entry in pages, lays the clones out in
 * a row, and shows the matching page when a clone is clicked. The pageButtons and pages arrays
 * share indices: ShowPage and EndPreLoadPages pair them by index and skip any slot where either is
 * null. StartPreLoadPages activates every page and calls its preload hook; EndPreLoadPages calls
 * the end hook, deactivates the pages and then hides this panel.
 */
using UnityEngine;

public class UIPage : UIPanel
{
    /// <summary>
    /// Recorded even when pageId matches no page.
    /// </summary>
    public int currPage { get; private set; }
    
    public UIPageButton pageButton;
    public UIPagePanel[] pages;
    protected UIPageButton[] pageButtons;
    public float pageButtonPadding = 10.0f;

    public UIPage()
        : base()
    {
    }

    public override string debugName()
    {
        return "UIPage";
    }

    /// <summary>
    /// Each clone starts at the template's position and is shifted right by the accumulated widths
    /// plus padding. For example, widths 40 and 50 with padding 10 give x offsets 0, 50 and 110.
    /// The method replaces pageButtons without destroying existing clones, so ClearButton should
    /// run first when rebuilding.
    /// </summary>
    public void CreateButton()
    {
        if (pages == null)
            return;

        float offsetX = 0.0f;

        pageButtons = new UIPageButton[pages.Length];
        for ( int i = 0; i < pages.Length; ++i )
        {
			UIPagePanel page = pages[i];
            // A null page leaves a null slot in pageButtons at the same index.
            if( page == null ) continue;

            GameObject clone = GameObject.Instantiate( pageButton.gameObject ) as GameObject;
            clone.SetActive( true );
            clone.transform.parent = gameObject.transform;
            clone.name = "PageButton_" + page.pageName;
            UIPageButton cloneButton = clone.GetComponent< UIPageButton >();
            if ( cloneButton == null ) continue;

            pageButtons[ i ] = cloneButton;
            // pageName becomes the localization id for the button label.
            cloneButton.locId = page.pageName;
            cloneButton.SetLabelFromLocId();
            cloneButton.pageId = i;
            cloneButton.evClick += OnClick;

            Vector3 newPGpos = new Vector3( pageButton.transform.position.x + offsetX, pageButton.transform.position.y,
                                            pageButton.transform.position.z );
            clone.transform.position = newPGpos;

            offsetX += cloneButton.GetSize().x + pageButtonPadding;
        }
    }

    /// <summary>
    /// Destroys the cloned buttons and forgets them, so Start or a later CreateButton can build a
    /// fresh set.
    /// </summary>
    public void ClearButton()
    {
        if ( pageButtons != null )
        {
            for ( int i = 0; i < pageButtons.Length; ++i )
            {
                if ( pageButtons[ i ] != null )
                    GameObject.Destroy( pageButtons[ i ].gameObject );
                pageButtons[ i ] = null;
            }
            pageButtons = null;
        }
    }
    /// <summary>
    /// Only deactivates the pages; they are not destroyed, and the array is dropped.
    /// </summary>
    public void ClearPages()
    {
        if ( pages != null )
        {
            for ( int i = 0; i < pages.Length; ++i )
            {
                pages[ i ].SetActive( false );
            }
            pages = null;
        }
    }
    /// <summary>
    /// Builds the buttons only once. It does not select any page, so ShowPage must be called to
    /// show one.
    /// </summary>
    public override void Start()
    {
        if ( pageButtons == null )
        {
            CreateButton();
        }
    }
    public void OnClick( UIButton sender )
    {
        // The cast expects every clicked sender to be a UIPageButton, which CreateButton
        // guarantees for its own clones.
        UIPageButton btn = ( UIPageButton ) sender;
        ShowPage( btn.pageId );
    }

    public void StartPreLoadPages()
    {
        SetActive( true );
        if ( pages == null ) return;

        for ( int i = 0; i < pages.Length; ++i )
        {
			UIPagePanel page= pages[ i ];
            if ( page == null ) continue;

            page.gameObject.SetActive( true );
            page.OnStartPreLoad();
        }
    }
    public void EndPreLoadPages()
    {
        // Does nothing until the buttons exist, and pages without a button stay active.
        if ( pageButtons == null ) return;
        if ( pages == null ) return;

        for ( int i = 0; i < pages.Length; ++i )
        {
			UIPagePanel page= pages[ i ];
            if ( page == null ) continue;

            UIPageButton button = pageButtons[ i ];
            if ( button == null ) continue;
            
            page.OnEndPreLoad();
            page.gameObject.SetActive( false );
        }

        SetActive( false );
    }
    /// <summary>
    /// A pageId outside the range hides every page and unmarks every button.
    /// </summary>
    public void ShowPage( int pageId )
    {
        if ( pageButtons == null ) return;
        if ( pages == null ) return;

        currPage = pageId;
        for ( int i = 0; i < pages.Length; ++i )
        {
            UIPagePanel page = pages[ i ];
            if ( page == null ) continue;

            UIPageButton pageBtn = pageButtons[ i ];
            if ( pageBtn == null ) continue;

            if ( i == pageId )
            {
                pageBtn.SetBorder( true );
                page.SetActive( true );
                page.OnShow();
            }
            else
            {
                pageBtn.SetBorder( false );
                page.SetActive( false );
            }
        }
    }
}
