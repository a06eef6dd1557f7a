/*
 * Panel hosting a web view that loads a URL and reacts to messages sent from the page. Initialize
 * registers the message callback and the orientation handler and keeps the view hidden until the
 * page reports "loaded". It then loads the URL and injects a per-platform script defining
 * window.Unity.call. A "claimed" message closes the panel, shows a wait panel and requests player
 * data, which on success refreshes the player and the HUD.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;

public class UIClaimCode : UIPanel
{
    public UIButton btnOk;
    public UIButton btnCancel;
    public UITextMeshShadow description;
    public UITextMeshShadow confirmation;
    public WebViewObject webViewObject;
    public ValueBoolEventHandler callback;

    public void Initialize(string url)
    {
        // "loaded" closes the wait panel opened in OnPushed and shows the view, "close" closes
        // this panel, and "claimed" starts the player refresh; every message, known or not, is
        // logged.
        webViewObject.Init((string msg) =>
        {
            switch (msg)
            {
                case "loaded":
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
                    webViewObject
                    .SetVisibility(true);
                    break;
                case "close":
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_CLAIM_CODE, eGUI_Control.GUI_NORMAL, true);
                    break;
                case "claimed":
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_CLAIM_CODE, eGUI_Control.GUI_NORMAL, true);
                    GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, null, null, null);
                    Connection.Instance.GetPlayer(OnGetPlayerComplete);
                    break;
            }

            Debug.Log(string.Format("CallFromJS[{0}]", msg));
        });

        // Removing before adding keeps one registration if Initialize runs again; OnPopped removes
        // it.
        var fluidCamera = FluidUICamera.GetFluidUICamera();
        if (fluidCamera != null)
        {
            fluidCamera.onOrientationChange -= OnOrientationChanged;
            fluidCamera.onOrientationChange += OnOrientationChanged;
            OnOrientationChanged(fluidCamera.currentOrientation);
        }

        // The view stays hidden until the page sends "loaded".
        webViewObject.SetVisibility(false);
        webViewObject.SetMargins(0, 0, 0, 0);

        webViewObject.LoadURL(url);
        // On Apple platforms, messages are passed by briefly inserting an iframe whose src is
        // "unity:" plus the message. Web players forward through parent.unityWebView.sendMessage
        // to WebViewObject, and other platforms get no injected script.
        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.IPhonePlayer:
                webViewObject.EvaluateJS("window.addEventListener('load', function() {" +
                                        "\twindow.Unity = {" +
                                        "\t\tcall:function(msg) {" +
                                        "\t\t\tvar iframe = document.createElement('IFRAME');" +
                                        "\t\t\tiframe.setAttribute('src', 'unity:' + msg);" +
                                        "\t\t\tdocument.documentElement.appendChild(iframe);" +
                                        "\t\t\tiframe.parentNode.removeChild(iframe);" +
                                        "\t\t\tiframe = null;" +
                                        "\t\t}" +
                                        "\t}}, false);"
                                        );
                break;
            case RuntimePlatform.OSXWebPlayer:
            case RuntimePlatform.WindowsWebPlayer:
                webViewObject.EvaluateJS(
                                        "parent.$(function() {" +
                                        "\twindow.Unity = {" +
                                        "\t\tcall:function(msg) {" +
                                        "\t\t\tparent.unityWebView.sendMessage('WebViewObject', msg)" +
                                        "\t\t}" +
                                        "\t};});");
                break;
        }
        GuiManager.Instance.ForceFetchQueuedPanel(true);
    }

    public override void OnFocus()
    {
        base.OnFocus();

        if (PlayerPrefs.HasKey("DR_Launch_Url") == true)
        {
            Debug.Log(PlayerPrefs.GetString("DR_Launch_Url"));
        }
    }

    /// <summary>
    /// Opens the wait panel while keeping this panel active; it is closed by the "loaded" message
    /// or by OnGetPlayerComplete.
    /// </summary>
    public override void OnPushed()
    {
        base.OnPushed();

        btnOk.AddUniqueEventHandler(OnBtnOkClick);
        btnCancel.AddUniqueEventHandler(OnBtnCancelClick);

        // popped시 GUI_WAIT panel을 강제로 열어야 하기 때문. 덧 입혀지는 패널 같은 경우에는 문제가 되지 않으니. 일단 이 처리.
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, null, null, null);
    }

    /// <summary>
    /// Detaches the button handlers and the orientation handler added in OnPushed and Initialize.
    /// </summary>
    public override void OnPopped()
    {
        base.OnPopped();

        btnOk.evClick -= OnBtnOkClick;
        btnCancel.evClick -= OnBtnCancelClick;

        var fluidCamera = FluidUICamera.GetFluidUICamera();
        if (fluidCamera != null)
        {
            fluidCamera.onOrientationChange -= OnOrientationChanged;
        }
    }

    /// <summary>
    /// Only resets the margins and logs the web host URL.
    /// </summary>
    void OnBtnOkClick(UIButton src)
    {
        webViewObject.SetMargins(0, 0, 0, 0);
        Debug.Log(Connection.Instance.WebHostUrl);
    }

    void OnBtnCancelClick(UIButton src)
    {
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_CLAIM_CODE, eGUI_Control.GUI_NORMAL, true);
    }

    void OnOrientationChanged(DeviceOrientation orientation)
    {
        webViewObject.SetMargins(0, 0, 0, 0);
    }

    /// <summary>
    /// The wait panel closes whatever the status, and player data and HUD are updated only on
    /// Success.
    /// </summary>
    void OnGetPlayerComplete(GetPlayerResponseDto dto, long latencyTicks)
    {
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);

        if (dto.Status == OperationStatus.Success)
        {
            Player.Instance.InitializeFromServerLocal(dto);
            WorldHud.Refresh();
        }
    }
}
