/*
 * Scene state for the map scene that starts the map scene manager only after the player is logged
 * in and the game info is loaded. On begin it either loads the game info directly or logs in
 * first. A failed login shows an error for the known codes and returns to the login scene. Update
 * and end reach the manager only once GameInfo reports both login and readiness, so frames before
 * loading finishes are skipped.
 */
namespace Shearing
{
    public class MapSceneState : ISceneState
    {
        MapSceneManager mapSceneManager;

        public MapSceneState()
        {
            SceneName = "2_MapScene";
            mapSceneManager = new MapSceneManager();
        }

        /// <summary>
        /// 进入的回调函数
        /// </summary>
        public override void StateBegin()
        {
            if (GameInfo.Instance().HasLogined())
            {
                //这里取得服务端的注册信息
                GameInfo.Instance().initGameInfo(() =>
                {
                    mapSceneManager.Initial();
                });
            }
            else
            {
                // Code 200 means success. Codes 101, 102 and 800 each show a message, and any
                // other failure code switches scene without one.
                GameInfo.Instance().Login((code) =>
                {
                    if (code == 200)
                    {
                        GameInfo.Instance().initGameInfo(() =>
                        {
                            mapSceneManager.Initial();
                        });
                    }
                    else
                    {
                        switch (code)
                        {
                            case 101:
                                CommonPageManager.ShowErrorMessage("用户不存在！");
                                break;
                            case 102:
                                CommonPageManager.ShowErrorMessage("密码错误！");
                                break;
                            case 800:
                                CommonPageManager.ShowErrorMessage("数据错误，返回登录界面");
                                break;
                        }
                        SceneStateManager.SetNextSceneState(new LoginSceneState());
                    }

                });

            }

        }

        /// <summary>
        /// 每帧调用
        /// </summary>
        public override void StateUpdate()
        {
            if (GameInfo.Instance().HasLogined() && GameInfo.Instance().IsReady())
            {
                mapSceneManager.Update();
            }
        }

        /// <summary>
        /// 退出的回调
        /// </summary>
        public override void StateEnd()
        {
            // Uses the same guard as StateUpdate, so leaving before readiness skips Release.
            if (GameInfo.Instance().HasLogined() && GameInfo.Instance().IsReady())
            {
                mapSceneManager.Release();
            }
        }
    }
}
