/*
 * Provides static entry points that drive the game SDK. ClickInitSdk builds init parameters from
 * UCConfig, and the other Click methods forward login, logout, payment, role data, page and exit
 * calls; ClickPay adds an order id and a signature from Utils.sign. The login-success callback
 * calls UCLoginGame, which then logs in to the game server through GameInfo. If the server
 * connection is not up yet, it hands off to the DelayLogin coroutine, and success on either path
 * moves to MapSceneState.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Shearing;

public class UCSDK : MonoBehaviour
{
	#region handle function
    /// <summary>
    /// 初始化SDK
    /// </summary>
	public static void ClickInitSdk() 
	{
        // Forces the screen to landscape so it matches gpi.Orientation below.
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        GameParamInfo gpi = new GameParamInfo();
        gpi.GameId = UCConfig.gameId;
        gpi.EnablePayHistory = UCConfig.enablePayHistory;
        gpi.EnableUserChange = UCConfig.enableUserChange;
        gpi.Orientation = UCOrientation.LANDSCAPE;
        SDKParams sdkParams = new SDKParams();
        sdkParams.Add("gameParams", gpi);
        UCGameSdk.initSDK(sdkParams);
	}

    /// <summary>
    /// 登录
    /// </summary>
    public static void ClickLogin()
	{
		UCGameSdk.login();
	}

    /// <summary>
    /// 退出登录
    /// </summary>
	public static void ClickLogout()
	{
		UCGameSdk.logout();
	}

    /// <summary>
    /// 打开充值页面
    /// </summary>
	public static void ClickPay()
	{
        UnityEngine.Debug.Log("ClickPay accountId:" + UCConfig.accountId);
        SDKParams sdkParams = new SDKParams();
		sdkParams.Add("accountId", UCConfig.accountId);
		// cpOrderId is the local time to the second, so two payments made within the same second
		// share an id.
		sdkParams.Add("cpOrderId", refreshOrderId());
		sdkParams.Add("amount", "0.01");
		sdkParams.Add("notifyUrl", "http://www.taobao.com");
		sdkParams.Add("callbackInfo", "游戏支付信息");
		sdkParams.Add("signType", "MD5");
		// getSign runs before this Add, so the map it signs has no sign entry yet; signType is
		// present, but Utils.sign skips it.
		sdkParams.Add("sign", getSign(sdkParams));
		UCGameSdk.pay(sdkParams);
	}


    /// <summary>
    /// 退出
    /// </summary>
	public static void ClickExitSdk()
	{
		UCGameSdk.exitSDK();
	}

    public static void ClickSumitRole()
    {
        SDKParams sdkParams = new SDKParams();
        sdkParams.Add("roleId", "角色ID");
        sdkParams.Add("roleName", "角色名");
        // The casts store these numbers boxed as long rather than int.
        sdkParams.Add("roleLevel", (long)1);
        sdkParams.Add("roleCTime", (long)1456397360);
        sdkParams.Add("zoneId", "区服ID");
        sdkParams.Add("zoneName", "区服名");
        UCGameSdk.submitRoleData(sdkParams);
    }

    public static void ClickShowPage()
    {
        SDKParams sdkParams = new SDKParams();
        sdkParams.Add("action", "showPage");
        sdkParams.Add("business", "bindPhone");
        sdkParams.Add("orientation", 1);
        UCGameSdk.showPage(sdkParams);
    }

#endregion
#region private function
    private static string refreshOrderId()
	{
		return System.DateTime.Now.ToString("yyyyMMddHHmmss");
	}
	

	private static string getSign(SDKParams sdkParams)
	{
		return Utils.sign(sdkParams, UCConfig.apiKey);
	}
	#endregion

    #region sdk任务
    public static void UCLoginGame(string sid)
    {
        AudioManager.PlayBtnClick();
        GameInfo.Instance().uc_sid = sid;
        if (!GameInfo.Instance().connectSucc)
        {
            CommonPageManager.ShowErrorMessage("正在连接服务器……",1);
            // A static method cannot call the instance StartCoroutine, so the coroutine is started
            // through TaskHelper.
            TaskHelper.StartCoroutine(DelayLogin());
            return;
        }
        GameInfo.Instance().Login((code)=> {
            if (code == ResultCode.SUCCESS)
                SceneStateManager.SetNextSceneState(new MapSceneState());
            else
            {
                // A failed login shows an error, and dismissing it shuts down through
                // UCGameSdk.exitSDK.
                CommonPageManager.ShowErrorMessage("连接不上服务器，请退出游戏重新登录！" , 1, (obj) =>
                {
                    UCGameSdk.exitSDK();
                });
            }
        });
    }

    /// <summary>
    /// Waits one frame, then checks the connection every 3 seconds. The count passes 3 after the
    /// fourth wait, about 12 seconds in, which shows an exit prompt and stops polling. If
    /// connected, it logs in as UCLoginGame does, but a failed login here only shows a message and
    /// offers no exit callback.
    /// </summary>
    public static System.Collections.IEnumerator DelayLogin()
    {
        yield return null;
        int count = 0;
        while (!GameInfo.Instance().connectSucc)
        {
            yield return new WaitForSeconds(3);
            ++count;
            if (count > 3)
            {
                CommonPageManager.ShowErrorMessage("连接不上服务器，请退出游戏重新登录！" , 1, (obj) =>
                {
                    UCGameSdk.exitSDK();
                });
                break;
            }
        }
        if (GameInfo.Instance().connectSucc)
        {
            GameInfo.Instance().Login((code) => {
                if (code == ResultCode.SUCCESS)
                    SceneStateManager.SetNextSceneState(new MapSceneState());
                else
                {
                    CommonPageManager.ShowErrorMessage("登入失败，请检查账号信息" , 1);
                }
            });
        }
    }
    #endregion
}
