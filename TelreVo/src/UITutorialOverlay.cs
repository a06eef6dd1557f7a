/*
 * Drives one tutorial page: it fills the page's texts, splash and minimap animation, and plays
 * Animation clips to fly its parts in and out. Activating the page switches its blocker off and
 * starts FlyIn, which either plays the failure page or hands over to the current step's FlyIn.
 * OnDoneFlyIn then reports back to the controller, re-enables the blocker and shows the finger.
 * Each Fly call plays a named clip and schedules its callback through the controller's
 * PerformAction after the given delay plus the clip length.
 */
using UnityEngine;

public class UITutorialOverlay : MonoBehaviour
{
    // text components with adding fx
    [System.Serializable]
    public struct TutorialText
    {
        public UITextMeshShadow text;
        public bool useFx;
        /// <summary>
        /// Created at runtime from textFxPrefab, and set only when useFx is on and text is
        /// assigned; NonSerialized keeps it out of serialized data.
        /// </summary>
        [System.NonSerialized]
        public Transform fx;

        public Transform transform { get { return text.transform; } }
    }

    // first main text
    public TutorialText textUpper;
    // "main" text
    public TutorialText textMain;
    // description below main text
    public TutorialText textDesc;
    // additional feedback msg similar to tutorial fail message
    public TutorialText textMsg;
    public GameObject textFxPrefab;
    public SpriteRenderer splashImage;
    // holds an animation which is "framed" inside the minimap
    public Transform miniScreen;
    // animations for main/upper/desc text
    public Animation textAnimation;
    // animation for feedback text
    public Animation msgAnimation;
    // animation for minimap animation
    public Animation insetAnimation;
    public Animation infoSplashAnimation;
    public Animation bgAnimation;
    public Animation fingerAnimation;
    
    // forces "blocking" of all inputs as long as not enabled
    public UIButton blocker;

    // custom "minimap animation"
    UITutorialAnimation currentInsetAnimation;

    // how much to wait after current page finishes "flying out" before transitioning
    public float FlyoutDelay { get; private set; }
    // certain tutorial simulations need to disable background physics background animations
    public bool DisableBgFlyInAnim { get; set; }
    public bool DisableBgFlyOutAnim { get; set; }

    void Awake()
    {
        SetupText(ref textUpper);
        SetupText(ref textMain);
        SetupText(ref textDesc);
        SetupText(ref textMsg);
    }

    /// <summary>
    /// Takes the struct by ref so the fx assignment lands in the field and not in a copy. The fx is
    /// parented to the text at local z 10 with identity rotation and unit scale, and SetText later
    /// stretches its x scale.
    /// </summary>
    void SetupText(ref TutorialText text)
    {
        if (text.text != null && text.useFx)
        {
            text.fx = UnityEngineExtends.Instantiate<GameObject>(textFxPrefab).transform;
            text.fx.parent = text.transform;
            text.fx.localPosition = Vector3.forward * 10f;
            text.fx.localRotation = Quaternion.identity;
            text.fx.localScale = Vector3.one;
        }
    }

    public enum FlyMode
    {
        In,
        Out,
    }

    /*
     * Show/hide
     * */
    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
        // Only activation does work here: the blocker stays off until OnDoneFlyIn, so the page
        // cannot be clicked during its fly-in.
        if (active)
        {
            if (blocker != null)
                blocker.isEnabled = false;

            FlyIn();
        }
    }

    /*
     * All this here serves to fill in content for the overlay as it flies in/out
     * */
    public void SetSplash(Sprite splashSprite)
    {
        splashImage.sprite = splashSprite;
    }

    public void SetText(string upper, string main, string desc)
    {
        // The text object is switched on for the update and then restored, so this call leaves its
        // visibility as it was.
        bool state = textAnimation.gameObject.activeSelf;
        textAnimation.gameObject.SetActive(true);
        
        textUpper.text.SetText(upper);
        textMain.text.SetText(main);
        textDesc.text.SetText(desc);

        // set fx scale relative to main text's
        if(textUpper.useFx)
            textUpper.fx.localScale = new Vector3(textUpper.text.GetSize().x/1000f, 1f, 1f);
        if(textMain.useFx)
            textMain.fx.localScale = new Vector3(textMain.text.GetSize().x/1000f, 1f, 1f);
        if(textDesc.useFx)
            textDesc.fx.localScale = new Vector3(textDesc.text.GetSize().x/1000f, 1f, 1f);

        textAnimation.gameObject.SetActive(state);
    }

    public void FlyBg(FlyMode mode, System.Action action = null, float delay = 0, bool includeClipLength = true)
    {
        FlyAnim(bgAnimation, mode == FlyMode.In ? "TutorialBgFadeIn" : "TutorialBgFadeOut",
                action, delay, includeClipLength);
    }

    public void FlyText(FlyMode mode, System.Action action = null, float delay = 0, bool includeClipLength = true)
    {
        // The zoom sound fires for both fly-in and fly-out.
        AudioUtils.FireCustomEvent("TutorialTextZoom");
        FlyAnim(textAnimation, mode == FlyMode.In ? "TutorialTextFlyIn" : "TutorialTextFlyOut",
                action, delay, includeClipLength);
    }

    public void FlyInset(FlyMode mode, System.Action action = null, float delay = 0, bool includeClipLength = true)
    {
        FlyAnim(insetAnimation, mode == FlyMode.In ? "TutorialInsetFlyIn" : "TutorialInsetFlyOut",
                action, delay, includeClipLength);
    }

    public void FlyInfoSplash(FlyMode mode, System.Action action = null, float delay = 0, bool includeClipLength = true)
    {
        FlyAnim(infoSplashAnimation, mode == FlyMode.In ? "TutorialInfoSplashFadeIn" : "TutorialInfoSplashFadeOut",
                action, delay, includeClipLength);
    }

    /// <summary>
    /// Restarts the named clip from the start. The wait adds the length of anim.clip, so a delay of
    /// 0.5 with a 1s clip runs the action after 1.5s. Without an Animation the action still runs
    /// after the bare delay, and a null action does nothing.
    /// </summary>
    void FlyAnim(Animation anim, string clipname, System.Action action, float delay, bool includeClipLength)
    {
        if (anim != null)
        {
            anim.gameObject.SetActive(true);
            anim.Stop();
            anim.Play(clipname);

            if (includeClipLength)
                delay += anim.clip.length;
        }
        Singleton<UITutorialController>.Instance.PerformAction(action, delay);
    }

    void FlyFailed(FlyMode mode)
    {
        FlyBg(mode);
        FlyInset(mode);
        // All three parts start together; only the end of the text clip calls OnDoneFlyIn, and
        // only when flying in.
        FlyText(mode,delegate { if (mode == FlyMode.In) OnDoneFlyIn(); });
    }

    public void FlyIn()
    {
        // The finger stays hidden during any fly and is shown again only in OnDoneFlyIn.
        if(fingerAnimation != null)
            fingerAnimation.gameObject.SetActive(false);

        UITutorialController tcon = Singleton<UITutorialController>.Instance;
        // if failed run, fly in failed page
        if (tcon.currentMode == UITutorialController.eMode.Failure)
            FlyFailed(FlyMode.In);
        else
            // otherwise fly in to goal
            tcon.currentStep.FlyIn();
    }

    // after fly in is done, activate it
    public void OnDoneFlyIn()
    {
        Singleton<UITutorialController>.Instance.OnDoneFlyIn();

        if (blocker != null)
            blocker.isEnabled = true;

        if(fingerAnimation != null)
            fingerAnimation.gameObject.SetActive(true);
    }

    public void FlyOut()
    {
        if(fingerAnimation != null)
            fingerAnimation.gameObject.SetActive(false);

        UITutorialController tcon = Singleton<UITutorialController>.Instance;
        // if failed the run, fly out the failed page
        if (tcon.currentMode == UITutorialController.eMode.Failure)
            FlyFailed(FlyMode.Out);
        else
            tcon.currentStep.FlyOut();
    }
    
    /// <summary>
    /// A new prefab replaces the previous instance, and a null prefab returns early, leaving the
    /// old one playing. Parenting the instance to miniScreen makes it follow the minimap as the
    /// controller moves it.
    /// </summary>
    public void SetAnimation(UITutorialAnimation animPrefab)
    {
        if (miniScreen == null) return;
        if (animPrefab == null) return;

        if (currentInsetAnimation != null) Destroy(currentInsetAnimation.gameObject);
        currentInsetAnimation = (UITutorialAnimation)Instantiate(animPrefab, miniScreen.position, Quaternion.identity);
        currentInsetAnimation.transform.parent = miniScreen;
        currentInsetAnimation.anim.Play();
    }

    /* 
     * Send message
     */
    public void SendMsg(string msg, System.Action action)
    {
        // When the text or the animation is missing, the method returns before scheduling, so the
        // action never runs.
        if (textMsg.text == null || msgAnimation == null) return;

        msgAnimation.gameObject.SetActive(true);
        textMsg.text.SetText(msg);

        // set fx scale relative to main text's
        if (textMsg.useFx)
            textMsg.fx.localScale = new Vector3(textMsg.text.GetSize().x / 1000f, 1f, 1f);

        msgAnimation.Stop();
        msgAnimation.Play();
        AudioUtils.FireCustomEvent("TutorialTextZoom");
        // The action runs once the message clip has played its full length.
        float length = msgAnimation.clip.length;

        Singleton<UITutorialController>.Instance.PerformAction(action, length);                                        
    }
}
