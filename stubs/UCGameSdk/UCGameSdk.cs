// Stand-in for the UC game SDK: answers as the phone's SDK does, by SendMessage to UCCallbackMessage on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class UCGameSdk
{
    public static void initSDK(SDKParams sdkParams)
    {
        Begin("initSDK");
        Answer("onInitSucc", null);
    }

    public static void login()
    {
        Begin("login");
        string sid = Environment.GetEnvironmentVariable("UC_SESSION_ID");
        Answer("onLoginSucc", string.IsNullOrEmpty(sid) ? "uc-sid-1" : sid);
    }

    public static void logout()
    {
        Begin("logout");
        Answer("onLogoutSucc", null);
    }

    public static void exitSDK()
    {
        Begin("exitSDK");
        Answer("onExitSucc", null);
    }

    // never paid: the player always leaves the pay page
    public static void pay(SDKParams sdkParams)
    {
        string orderId = Get(sdkParams, "cpOrderId");
        Begin("pay cpOrderId=" + orderId);
        Answer("onPayUserExit", JsonMapper.ToJson(new Dictionary<string, string> { { "orderId", orderId } }));
    }

    public static void submitRoleData(SDKParams sdkParams)
    {
        Begin("submitRoleData");
        Answer("onExecuteSucc", "submitRoleData");
    }

    // the page is closed without a result
    public static void showPage(SDKParams sdkParams)
    {
        Begin("showPage");
        Answer("onShowPageResult", JsonMapper.ToJson(new Dictionary<string, string>
        {
            { "business", Get(sdkParams, "business") }, { "result", "closed" }
        }));
    }

    /// Starts the account-verify web service (once; a taken port is logged and skipped).
    public static void StartVerifyService()
    {
        UCVerifyService.Start(UCConfig.accountVerifySessionUrls[1]);
    }

    static void Begin(string call)
    {
        Debug.Log("UCGameSdk." + call);
        Loom.Initialize();
        StartVerifyService();
    }

    static string Get(SDKParams p, string key)
    {
        object v;
        return p != null && p.TryGetValue(key, out v) && v != null ? v.ToString() : string.Empty;
    }

    // the phone's answer arrives asynchronously, on a later frame
    static void Answer(string method, string arg)
    {
        int frame = Time.frameCount;
        Loom.QueueOnMainThread(() => Deliver(frame, method, arg));
    }

    static void Deliver(int frame, string method, string arg)
    {
        if (Time.frameCount == frame)
        {
            Loom.QueueOnMainThread(() => Deliver(frame, method, arg));
            return;
        }
        UCCallbackMessage target = UnityEngine.Object.FindObjectOfType<UCCallbackMessage>();
        if (target == null)
            Debug.LogWarning("UCGameSdk: no UCCallbackMessage for " + method);
        else if (arg == null)
            target.gameObject.SendMessage(method);
        else
            target.gameObject.SendMessage(method, arg);
    }
}
