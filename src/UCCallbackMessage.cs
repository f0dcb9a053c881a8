/*
 * Receives the game SDK's callbacks as public methods, logs each one and reacts to a few of them.
 * Init success opens the login scene, init failure offers to retry UCSDK.ClickInitSdk, login
 * failure reopens login, and exit success quits the application. Login success stores the sid,
 * starts the game-server login through UCSDK.UCLoginGame, and on a Loom background thread fetches
 * the account id into UCConfig.accountId. Order and page callbacks parse their JSON argument only
 * to log fields from it.
 */
using UnityEngine;
using System.Net;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using Shearing;

public class UCCallbackMessage : MonoBehaviour
{
	/// <summary>
	/// See <code>UCGameSdkCallbackListener.OnInitSucc</code>
	/// </summary>
	public void onInitSucc()
	{
		UnityEngine.Debug.Log("初始化成功");
        SceneStateManager.SetNextSceneStateAsync( new LoginSceneState(), 2);
	}

	/// <summary>
	/// See <code>UCGameSdkCallbackListener.OnInitFailed</code>
	/// </summary>
	public void onInitFailed(string msg)
	{
		UnityEngine.Debug.Log("初始化失败：" + msg);
        // Dismissing the error re-runs ClickInitSdk, so every failure offers another attempt, with
        // no limit here.
        CommonPageManager.ShowErrorMessage("初始化失败：" + msg , 1, (obj) =>
        {
            UCSDK.ClickInitSdk();
        });
    }

	/// <summary>
	/// See <code>UCGameSdkCallbackListener.OnLoginSucc</code>
	/// </summary>
	public void onLoginSucc(string sid)
	{
        UnityEngine.Debug.Log("账号登录成功");
        // This assignment has to come first, because the background lookup below reads
        // UCConfig.sid rather than the sid parameter.
        UCConfig.sid = sid;
        UCSDK.UCLoginGame(sid);

        // 获取accountId
        Loom.RunAsync(() =>
        {
            // getRequestAccount blocks on an HTTP round trip, so it runs off the main thread.
            // UCConfig.accountId, which UCSDK.ClickPay reads, keeps its earlier value until this
            // finishes, and it is not assigned if the request throws.
            AccountManager manager = new AccountManager();
            UCConfig.accountId = manager.getRequestAccount(UCConfig.gameId, UCConfig.sid);

        });
	}

	/// <summary>
	/// See <code>UCGameSdkCallbackListener.OnLoginFailed</code>
	/// </summary>
	public void onLoginFailed(string msg)
	{
		UnityEngine.Debug.Log("账号登录失败：" + msg);
        // Calls login again at once, so each failure brings the SDK login back.
        UCSDK.ClickLogin();
	}

	/// <summary>
	/// See <code>UCGameSdkCallbackListener.OnLogoutSucc</code>
	/// </summary>
	public void onLogoutSucc()
	{
		UnityEngine.Debug.Log("账号退出成功");
	}

	/// <summary>
	/// See <code>UCGameSdkCallbackListener.OnLogoutFailed</code>
	/// </summary>
	public void onLogoutFailed(string msg)
	{
		UnityEngine.Debug.Log("账号退出失败：" + msg);
	}

	/// <summary>
	/// See <code>UCGameSdkCallbackListener.OnExitSucc</code>
	/// </summary>
	public void onExitSucc()
	{
		UnityEngine.Debug.Log("退出游戏成功");
		UnityEngine.Application.Quit();
	}

	/// <summary>
	/// See <code>UCGameSdkCallbackListener.OnExitCanceled</code>
	/// </summary>
	public void onExitCanceled(string msg)
	{
		UnityEngine.Debug.Log("退出游戏失败：" + msg);
	}

	/// <summary>
	/// See <code>UCGameSdkCallbackListener.OnCreateOrderSucc</code>
	/// </summary>
	public void onCreateOrderSucc(string orderInfo)
	{
		JsonData jsonObject = JsonMapper.ToObject(orderInfo);
		// The cast expects orderId to hold a JSON string.
		string orderId = (string) jsonObject["orderId"];
		
		UnityEngine.Debug.Log ("支付订单成功：订单号=" + orderId);
	}
	
	/// <summary>
	/// See <code>UCGameSdkCallbackListener.OnPayUserExit</code>
	/// </summary>
	public void onPayUserExit(string orderInfo)
	{
		JsonData jsonObject = JsonMapper.ToObject(orderInfo);
		string orderId = (string) jsonObject["orderId"];
		
		UnityEngine.Debug.Log ("用户取消支付：订单号=" + orderId);
	}


	/// <summary>
	/// See <code>UCGameSdkCallbackListener.OnExecuteSucc</code>
	/// </summary>
	public void onExecuteSucc(string msg)
	{
		UnityEngine.Debug.Log("指令执行成功：" + msg);
	}

	/// <summary>
	/// See <code>UCGameSdkCallbackListener.OnExecuteFailed</code>
	/// </summary>
	public void onExecuteFailed(string msg)
	{
		UnityEngine.Debug.Log("指令执行失败：" + msg);
	}

	/// <summary>
	/// See <code>UCGameSdkCallbackListener.onShowPageResult</code>
	/// </summary>
	public void onShowPageResult(string msg)
	{
		// Both business and result are expected to be strings, but only result is logged.
		JsonData jsonObject = JsonMapper.ToObject(msg);

		// 业务类型，详见<code>UCBusinessType<code>
		string business = (string) jsonObject["business"];

		// 页面关闭后返回的结果，某些业务类型下有效，详见页面文档
		string result = (string) jsonObject["result"];

		UnityEngine.Debug.Log ("打开指定页面回调：" + result);
	}
}

/// <summary>
/// Looks up the SDK account id for a session id through a blocking JSON POST.
/// </summary>
public class AccountManager
{
    public AccountManager()
    {

    }
    public string getRequestAccount(int gameId, string sid)
    {
        string accountId = string.Empty;
        // Always posts to the second configured verify URL, at index 1.
        string url = UCConfig.accountVerifySessionUrls[1];

        string akey = "sid=" + sid + UCConfig.apiKey;
        // The sign is the MD5 hex digest of "sid=" + sid + apiKey; for example, sid abc hashes
        // "sid=abc" followed by the key.
        string sign = Utils.MD5Encrypt(akey);

        // Builds the body {"id":<ms
        // timestamp>,"data":{"sid":...},"game":{"gameId":...},"sign":...}, with each value
        // inserted as raw text.
        string data = "{\"id\":" + Utils.ConvertDateTimeInt(System.DateTime.Now) + ",\"data\":{\"sid\":\"" + sid + "\"},\"game\":{\"gameId\":" + gameId + "},\"sign\":\"" + sign + "\"}";

        // Logging is queued onto the main thread via Loom, because this method runs on a worker
        // thread when onLoginSucc calls it.
        Loom.QueueOnMainThread(() => {
            UnityEngine.Debug.Log("getRequestAccount > url=" + url);
        });

        byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(data);

        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
        webRequest.Method = "POST";
        webRequest.ContentType = "application/json";
        // ContentLength is the UTF-8 byte count, which exceeds the string length for non-ASCII
        // text.
        webRequest.ContentLength = requestBytes.Length;
        using (Stream reqStream = webRequest.GetRequestStream())
        {
            reqStream.Write(requestBytes, 0, requestBytes.Length);
        }

        using (WebResponse webResponse = webRequest.GetResponse())
        using (StreamReader responseReader = new StreamReader(webResponse.GetResponseStream(), Encoding.GetEncoding("utf-8")))
        {
            string result = responseReader.ReadToEnd();
            JsonData jsonObject = JsonMapper.ToObject(result);
            // The cast expects data.accountId in the response to be a string.
            accountId = (string)jsonObject["data"]["accountId"];
            Loom.QueueOnMainThread(() => {
                UnityEngine.Debug.Log("getRequestAccount > " + result);

            });
        }
        return accountId;
    }
}
