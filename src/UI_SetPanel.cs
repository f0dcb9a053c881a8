/*
 * A settings panel for background music, sound effects and auto-login, with logout and help
 * buttons. Each audio toggle has two listeners: one applies the state through AudioManager and the
 * other stores it with RecordSetPanelOption. OpenSetPanel loads the stored options into the
 * toggles before Display plays a scale-in tween. Close, OpenHelp and Hide all shrink the "Bg"
 * object before deactivating the root, and OpenHelp then hands over to UI_NoviceGuide.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Shearing;

//设置窗口类：用于设置bgm和音效的开关
public class UI_SetPanel : UIBase
{
    private Toggle toggle_BgToggle;        //背景音乐开关

    private Toggle toggle_loginToggle;

    private Toggle toggle_SoundEffect;     //音效开关

    private Button btn_logoff;             //注销按钮

    private Button btn_help;               //帮助按钮
    private Button btn_close;              //关闭按钮

    private GameObject bgGo;

    //初始化
    protected override void OnInitial()
    {
        // An already existing root keeps its current active state; only a freshly instantiated
        // prefab is hidden here.
        if (_root == null)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_SetPanel");
            _root = GameObject.Instantiate(prefab, UITool.CanvasGo.transform).transform;
            _root.gameObject.SetActive(false);
        }
        bgGo = _root.Find("Bg").gameObject;
        toggle_BgToggle = _root.Find("Bg/Toggle_bg").GetComponent<Toggle>();
        toggle_SoundEffect = _root.Find("Bg/Toggle_se").GetComponent<Toggle>();
        btn_logoff = _root.Find("Bg/Btn_logoff").GetComponent<Button>();
        btn_help = _root.Find("Bg/Btn_help").GetComponent<Button>();

        toggle_loginToggle = _root.Find("Bg/Toggle_Login").GetComponent<Toggle>();
        btn_close = _root.Find("Bg/Btn_Close").GetComponent<Button>();

        btn_close.onClick.AddListener(Close);
        btn_logoff.onClick.AddListener(LogOff);
        btn_help.onClick.AddListener(() =>
            {
                OpenHelp();
            });

        // Auto-login is only stored; unlike the audio toggles, it triggers no immediate action.
        toggle_loginToggle.onValueChanged.AddListener(SaveAutoLoginOption);

        // The AudioManager listener is added before the save listener, so it runs first on each
        // change.
        toggle_BgToggle.onValueChanged.AddListener(AudioManager.SetBGMState);
        toggle_SoundEffect.onValueChanged.AddListener(AudioManager.SetEffectMusicState);
        toggle_BgToggle.onValueChanged.AddListener(SaveBgmOption);
        toggle_SoundEffect.onValueChanged.AddListener(SaveSoundOption);
    }

    /// <summary>
    /// Disables all three buttons and marks the panel inactive during the 0.5s shrink, so nothing
    /// can be clicked mid-tween. The guide opens only after the panel is gone.
    /// </summary>
    private void OpenHelp()
    {
        AudioManager.PlayBtnClick();
        btn_help.interactable = false;
        btn_logoff.interactable = false;
        btn_close.interactable = false;
        IsActive = false;
        bgGo.transform.localScale = Vector3.one;
        bgGo.transform.DOScale(0, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            _root.gameObject.SetActive(false);
            btn_help.interactable = true;
            btn_logoff.interactable = true;
            btn_close.interactable = true;
            GetParent().FindChild<UI_NoviceGuide>().Show();
        });
    }

    /// <summary>
    /// 打开设置界面
    /// </summary>
    public void OpenSetPanel()
    {
        AudioManager.PlayBtnClick();
        // Runs before Display. Because a Unity Toggle raises onValueChanged when isOn actually
        // changes, loading a stored value that differs from the toggle re-applies the audio state
        // and re-saves it.
        ShowSavedOptions();

        Display();
    }

    /// <summary>
    /// 退出设置界面
    /// </summary>
    public void Close()
    {
        btn_close.interactable = false;
        AudioManager.PlayBtnClick();

        Hide();
    }

    /// <summary>
    /// 初始化开关状态
    /// </summary>
    void ShowSavedOptions()
    {
        // A missing stored value defaults to true, so a first launch shows auto-login, music and
        // effects all switched on.
        bool autologin = RecordSetPanelOption.GetBoolOption(RecordSetPanelOption.KEY_AUTO_LOGIN, true);
        bool bgm = RecordSetPanelOption.GetBoolOption(RecordSetPanelOption.KEY_BGM_SWITCH, true);
        bool sound = RecordSetPanelOption.GetBoolOption(RecordSetPanelOption.KEY_SOUND_SWITCH, true);

        toggle_loginToggle.isOn =autologin;
        toggle_BgToggle.isOn = bgm;
        toggle_SoundEffect.isOn = sound;
    }

    void SaveAutoLoginOption(bool isOn)
    {
        RecordSetPanelOption.SetBoolOption(RecordSetPanelOption.KEY_AUTO_LOGIN, isOn);
    }

    void SaveBgmOption(bool isOn)
    {
        RecordSetPanelOption.SetBoolOption(RecordSetPanelOption.KEY_BGM_SWITCH, isOn);
    }

    void SaveSoundOption(bool isOn)
    {
        RecordSetPanelOption.SetBoolOption(RecordSetPanelOption.KEY_SOUND_SWITCH, isOn);
    }

    /// <summary>
    /// 注销按钮的点击事件
    /// </summary>
    void LogOff()
    {
        AudioManager.PlayBtnClick();
        // Queues the login scene as the next state and then clears the player's session through
        // GameInfo.
        SceneStateManager.SetNextSceneState(new LoginSceneState());
        GameInfo.Instance().LogOut();
    }

    //关闭界面
    public override void Hide()
    {
        IsActive = false;
        // Skips the tween when the root is already hidden, so a repeated close does not replay the
        // animation.
        if (_root != null && _root.gameObject.activeSelf)
        {
            bgGo.transform.localScale = Vector3.one;
            bgGo.transform.DOScale(0, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
            {
                // Re-enables the close button that Close disabled; it stays disabled until the
                // 0.5s InBack shrink finishes.
                btn_close.interactable = true;
                _root.gameObject.SetActive(false);
            });
        }
    }

    //显示打开的界面
    public override void Display()
    {
        IsActive = true;
        // Reopening an already visible panel does not restart the scale-in.
        if (_root != null && !_root.gameObject.activeSelf)
        {
            _root.gameObject.SetActive(true);
            // Starts from zero scale and grows to full size with an OutBack ease over 0.5s.
            bgGo.transform.localScale = Vector3.zero;
            bgGo.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
        }
    }
}
