/*
 * Chat window for one friend. It is built from a prefab under the given parent unless a root
 * already exists, and it is named after the friend. Sending filters the input through
 * Constant.SensitiveWords, replaces surrogate characters, shows the message at once and sends it
 * through MessageManager. AddFriendChat adds incoming messages. Display and Hide animate the
 * background's scale, and clicking the root hides the window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using SimpleJson;
using DG.Tweening;
using Shearing;

public class UI_ChatPanel : UIBase
{
    string nickName;
    Text text_name;
    Button btn_send;
    InputField inputField_input;
    Transform trans;
    ScrollRect scrollRect;
    GameObject bgGo;
    // The running scale tween; Display and Hide kill it before starting their own.
    Tweener scaleTween;

    public UI_ChatPanel(string name, Transform trans)
    {
        nickName = name;
        this.trans = trans;
    }

    protected override void OnInitial()
    {
        if (_root == null)
            _root = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Friend/UI_ChatPanel"), trans).transform;
        _root.name = nickName;
        _root.gameObject.SetActive(false);

        text_name = _root.Find("Bg/Text_name").GetComponent<Text>();
        btn_send = _root.Find("Bg/InputField/Btn_send").GetComponent<Button>();
        inputField_input = _root.Find("Bg/InputField").GetComponent<InputField>();
        scrollRect = _root.Find("Bg/Scroll View").GetComponent<ScrollRect>();
        bgGo = _root.Find("Bg").gameObject;

        text_name.text = nickName;

        btn_send.onClick.AddListener(OnSendMsgBtnClick);
        _root.GetComponent<Button>().onClick.AddListener(Hide);
    }

    void OnSendMsgBtnClick()
    {
        string msg = Constant.SensitiveWords(inputField_input.text);
        // A null message gets through the first test because string == accepts null, and Trim is
        // reached only for text that is not null.
        if (msg == string.Empty || msg == null || msg.Trim() == string.Empty)
            return;
        // .NET regex matches each UTF-16 surrogate on its own, so an emoji made of a surrogate
        // pair turns into "??"; for example "hi😀" becomes "hi??".
        msg = Regex.Replace(msg, @"\p{Cs}", "?"); //过滤表情emoji??语言
        // The player's own message is shown at once, before the server replies; a failed send is
        // reported.
        UI_MyChatInfo myChat = new UI_MyChatInfo(scrollRect.content, GameInfo.Instance().nickName, msg, System.DateTime.Now.ToShortTimeString());
        myChat.Initial();
        // A normalized position of 0 is the bottom, so the view moves to the newest entry.
        scrollRect.DOVerticalNormalizedPos(0, 0.2f).SetDelay(0.1f);
        MessageManager.Instance().SendMessage(MessageType.CHAT_SENDMSG, (int code, List<JsonObject> list) =>
        {
            if (code == 200)
            {

            }
            else
            {
                CommonPageManager.ShowErrorMessage("消息发送失败");
            }
        }, nickName, msg);
        // The input is cleared straight away, whatever the result of the send.
        inputField_input.text = string.Empty;

    }

    public void AddFriendChat(string msg, string time)
    {
        UI_OtherChatInfo otherChat = new UI_OtherChatInfo(scrollRect.content, nickName, msg, time);
        otherChat.Initial();
        scrollRect.DOVerticalNormalizedPos(0, 0.2f).SetDelay(0.1f);
    }

    public override void Display()
    {
        _root.gameObject.SetActive(true);
        // Opens scrolled to the newest message and grows the background from zero to full size
        // over 0.3 seconds.
        scrollRect.verticalNormalizedPosition = 0;
        bgGo.transform.localScale = Vector3.zero;
        scaleTween.Kill();
        scaleTween = bgGo.transform.DOScale(Vector3.one, 0.3f);
    }
    public override void Hide()
    {
        // Killing the running tween first keeps an unfinished Display scale from competing with
        // this one; the root is deactivated only after the shrink completes.
        scaleTween.Kill();
        scaleTween = bgGo.transform.DOScale(Vector3.zero, 0.3f).OnComplete(() =>
        {
            _root.gameObject.SetActive(false);
        });
    }
}
