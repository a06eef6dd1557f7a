/*
 * Shows a native one- or two-button message box and hands the chosen button label to a callback.
 * Show stores the title, message, labels and callback in static fields, then on Android creates
 * the platform message or dialog and listens for its "complete" event. The close handler removes
 * its own listener and passes the matching label to the stored callback. Because this state is
 * static, only one callback is held at a time, and a later Show replaces it.
 */
using UnityEngine;

public class UIModalPopup : MonoBehaviour
{
    public delegate void onClick(string label);

    private static onClick okCallback;
    private static string Message = string.Empty;
    private static string Title = string.Empty;
    private static string[] ButtonLabel = null;

    /// <summary>
    /// Forwards a label to the stored callback when one is set.
    /// </summary>
    private static void OnOK(string cbstr)
    {
        if (okCallback != null)
            okCallback(cbstr);
    }

    static void OnMessageClose(CEvent e)
    {
        (e.dispatcher as AndroidMessage).removeEventListener("complete", OnMessageClose);

        if (okCallback != null)
            okCallback(ButtonLabel[0]);
    }

    static void OnDialogClose(CEvent e)
    {
        (e.dispatcher as AndroidDialog).removeEventListener("complete", OnDialogClose);

        int idx = 0;

        // YES picks the first label and NO the second; any other result keeps index 0, the first
        // label.
        switch ((AndroidDialogResult)(int)e.data)
        {
            case AndroidDialogResult.YES: idx = 0; break;
            case AndroidDialogResult.NO: idx = 1; break;
        }

        if (okCallback != null)
        {
            okCallback(ButtonLabel[idx]);
        }
    }

    public static void Show(string title, string msg, string buttonlabel, onClick callback)
    {
        Message = msg;
        Title = title;
        okCallback = callback;
        ButtonLabel = new string[] { buttonlabel };

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            AndroidMessage android = AndroidMessage.Create(Title, Message, buttonlabel);
            android.addEventListener("complete", OnMessageClose);
        }
        else
        {
        }
    }

    public static void Show(string title, string msg, string buttonALabel, string buttonBLabel, onClick callback)
    {
        Message = msg;
        Title = title;
        ButtonLabel = new string[] { buttonALabel, buttonBLabel };
        okCallback = callback;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            AndroidDialog android = AndroidDialog.Create(title, msg, buttonALabel, buttonBLabel);
            android.addEventListener("complete", OnDialogClose);
        }
    }

    public static void Hide()
    {

    }
}
