using UnityEngine;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;

/// <summary>
/// The HUD over the world map: the coin, diamond and elixir counters (each opening its shop), the main menu, gacha and inbox buttons
/// and the lunch box with its new-character flag. Refresh redraws it from the player's inventory.
/// </summary>
public class WorldHud : MonoBehaviour
{
    public static WorldHud Instance { get; private set; }

    public Camera camera2d;

    public GameObject coinGroup;
    public GameObject diamondGroup;
    public UIHudElixirGroup elixirGroup;

    public UIGraphicNumber textCoin;
    public UIGraphicNumber textDiamond;
    public ex3DSprite diamondSprite;
    public UITextMeshShadow textTotalNewOrUnreadMessages;

    public UIButton btnCoin;
    public UIButton btnDiamond;
    public UIButton btnElixir;
    public UIButton btnMenu;
    public UIButton btnGacha;
    public UIButton btnInbox;

    public UILunchBox_ElementPair lunchBox;
    public GameObject lunchBoxNewFlag;
    public Animation lunchBoxAnimation;

    /// <summary>
    /// Shown while any campaign is running.
    /// </summary>
    public GameObject[] saleIcons;

    /// <summary>
    /// Objects that HideAll hides and ShowAll shows again.
    /// </summary>
    public GameObject[] hideableGroups;

    private float coinPosZ;
    private bool coinInFront = false;
    private bool _inputEnabled = true;

    /// <summary>
    /// Turns the colliders of the HUD off and on, while a sequence plays on the map.
    /// </summary>
    public bool inputEnabled
    {
        get { return _inputEnabled; }
        set
        {
            _inputEnabled = value;
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>(true))
            {
                c.enabled = value;
            }
        }
    }

    protected virtual void Awake()
    {
        Instance = this;
        // The inbox button opens the inbox.
        if (btnInbox != null)
            btnInbox.AddUniqueEventHandler(b => GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_INBOX));
    }

    protected virtual void Start()
    {
        Refresh();
        OpenOnClick(btnCoin, eGUI_Id.GUI_COINSHOP);
        OpenOnClick(btnDiamond, eGUI_Id.GUI_DIAMONDSHOP);
        OpenOnClick(btnElixir, eGUI_Id.GUI_ELIXIRSHOP);
        OpenOnClick(btnMenu, eGUI_Id.GUI_MAIN_MENU);
        // The gacha opens on its main screen (hero or monster), over the background its other openers give it.
        OpenOnClick(btnGacha, eGUI_Id.GUI_GACHA, "TransitionCircleTeethBg");
    }

    /// <summary>
    /// A counter's button opens the shop of its currency; the menu button, the main menu; the gacha button, the gacha.
    /// </summary>
    static void OpenOnClick(UIButton button, eGUI_Id shop, string bgTransition = null)
    {
        if (button != null)
            button.AddUniqueEventHandler(b => GuiManager.Instance.OpenUIPanel(shop, eGUI_Control.GUI_NORMAL, null, bgTransition));
    }

    protected virtual void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public static void Refresh()
    {
        if (Instance == null) return;
        Instance.RefreshAll();
    }

    protected virtual void RefreshAll()
    {
        if (Player.Instance == null || Player.Instance.UserState == null || Player.Instance.UserState.Dto == null)
            return;

        InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
        if (textCoin != null)
            textCoin.SetNumber(inventory.Coin + inventory.FreeCoin);
        if (textDiamond != null)
            textDiamond.SetNumber(inventory.Diamond + inventory.FreeDiamond);
        if (elixirGroup != null)
            elixirGroup.Refresh();

        RefreshLunchBox();
        RefreshLunchBoxNewFlag();
        RefreshSaleIcons();
    }

    public void RefreshLunchBox()
    {
        if (lunchBox == null) return;

        PlayerDto dto = Player.Instance.UserState.Dto;
        if (dto.LunchBoxSelection == null || dto.LunchBoxSelection.Count == 0)
            return;

        LunchBoxItemDto item = dto.LunchBoxSelection[0];
        lunchBox.SetDecorations(PlayerHelper.CloneDecorationSelection(Player.Instance.UserState.Summary.DecorationSelection));
        lunchBox.SetElement(item.ElementType, item.MainCharacter, item.SubCharacter, true);
        lunchBox.SetDecorationMode(false);
    }

    /// <summary>
    /// The flag shows while the player has characters not seen in the lunch box yet.
    /// </summary>
    public void RefreshLunchBoxNewFlag()
    {
        if (lunchBoxNewFlag == null) return;

        NewFlags flags = PlayerState.GetNewFlags();
        lunchBoxNewFlag.SetActive(flags != null && flags.Characters != null && flags.Characters.Count > 0);
    }

    public void PlayLunchboxStretchAnimation()
    {
        if (lunchBoxAnimation != null)
        {
            lunchBoxAnimation.Stop();
            lunchBoxAnimation.Play();
        }
    }

    public void RefreshSaleIcons()
    {
        if (saleIcons == null) return;

        bool onSale = CampaignManager.instance != null && CampaignManager.instance.GetActiveCampaigns().Count > 0;
        for (int i = 0; i < saleIcons.Length; ++i)
        {
            if (saleIcons[i] != null)
                saleIcons[i].SetActive(onSale);
        }
    }

    public void HideAll()
    {
        SetGroupsActive(false);
    }

    public void ShowAll()
    {
        SetGroupsActive(true);
    }

    private void SetGroupsActive(bool active)
    {
        if (hideableGroups == null) return;

        for (int i = 0; i < hideableGroups.Length; ++i)
        {
            if (hideableGroups[i] != null)
                hideableGroups[i].SetActive(active);
        }
    }

    /// <summary>
    /// Pulls the coin counter in front of the open panels, so coins flying to it stay visible.
    /// </summary>
    public void BringCoinToFront()
    {
        if (coinGroup == null || coinInFront) return;

        coinInFront = true;
        Vector3 pos = coinGroup.transform.localPosition;
        coinPosZ = pos.z;
        if (GuiManager.Instance != null)
        {
            Vector3 world = coinGroup.transform.position;
            world.z = GuiManager.Instance.GetTopZValue() - GuiManager.Instance.GUIZInterval * 0.5f;
            coinGroup.transform.position = world;
        }
    }

    public void RestoreCoinFromFront()
    {
        if (coinGroup == null || !coinInFront) return;

        coinInFront = false;
        Vector3 pos = coinGroup.transform.localPosition;
        pos.z = coinPosZ;
        coinGroup.transform.localPosition = pos;
        Refresh();
    }

    public UIFloatingText floatingTextPrefab;

    /// <summary>
    /// A text that rises from pos and fades; pos is a world position, or one local to the HUD when
    /// worldPos is false.
    /// </summary>
    public void SpawnFloatingText(string text, Vector3 pos, Color color, float duration = 1f, bool worldPos = true)
    {
        if (floatingTextPrefab == null) return;

        UIFloatingText ft = Instantiate(floatingTextPrefab) as UIFloatingText;
        ft.transform.parent = transform;
        if (worldPos)
            ft.transform.position = pos;
        else
            ft.transform.localPosition = pos;
        ft.gameObject.SetActive(true);
        ft.OneShot(text, color, duration);
    }
}
