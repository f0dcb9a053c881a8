/*
 * Checks the player's start-up log on two platforms: the editor reaches the login scene with its
 * login button and never starts the SDK, while Android starts the SDK before that scene loads.
 */
using Xunit;

namespace Shearing.Tests
{
    // Boot, splash and the login scene, through the start.
    public class BootTests
    {
        [Fact]
        public void EditorSplashMovesToTheLoginSceneWithTheAccountLoginButton()
        {
            string output = Player.Run("wait 5\ntree Canvas\nquit\n", platform: "WindowsEditor");
            Assert.Contains("Scene loaded: 1_LoginScene", output);
            Assert.DoesNotContain("UCGameSdk.initSDK", output);
            Assert.Matches(@"UI_LoginPanel\r?\n\s+Btn_Login", output);
        }

        [Fact]
        public void AndroidSplashStartsTheSdkAndMovesToTheLoginSceneOnInit()
        {
            string output = Player.Run("wait 4\nquit\n");
            int init = output.IndexOf("UCGameSdk.initSDK");
            int scene = output.IndexOf("Scene loaded: 1_LoginScene");
            // IndexOf returns -1 when a line is absent, so this needs both lines, with the scene
            // after the SDK start.
            Assert.True(init >= 0 && scene > init, output);
            Assert.Contains("UCGameSdk.login", output);
        }
    }
}
