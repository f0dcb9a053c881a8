/*
 * Displays one chat bubble for a message the player sent: the constructor keeps the parent
 * transform and the name, message and time strings, and OnInitial instantiates the "UI_Chat_My"
 * prefab under that parent and writes the three strings into its labels.
 */
using Shearing;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 【我】发送消息显示的信息窗
/// </summary>
public class UI_MyChatInfo : UIBase
{
    private Transform content;
    private Text text_Name;
    private Text text_Msg;
    private Text text_Time;

    private string name;
    private string msg;
    private string time;

    public UI_MyChatInfo(Transform content, string name, string msg, string time)
    {
        this.content = content;
        this.name = name;
        this.msg = msg;
        this.time = time;
    }

    protected override void OnInitial()
    {
        // An existing root is reused and filled in again rather than replaced.
        if(_root == null)
        {
            _root = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Friend/UI_Chat_My"), content).transform;
        }
        text_Name = _root.Find("Text_name").GetComponent<Text>();
        text_Msg = _root.Find("Bg/Text_msg").GetComponent<Text>();
        text_Time = _root.Find("Bg/Text_time").GetComponent<Text>();

        text_Name.text = name;
        text_Msg.text = msg;
        text_Time.text = time;
    }
}
