/*
 * Scene state for 0_InitialScene that forwards begin, update and end to a UI_InitialPanel. The
 * panel's setup, per-frame work and release therefore follow this scene's lifetime.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

namespace Shearing
{
    public class InitalSceneState : ISceneState
    {
        UIBase initialPage;
        RecordSetPanelOption record;

        public InitalSceneState()
        {
            SceneName = "0_InitialScene";
            initialPage = new UI_InitialPanel();
            record = new RecordSetPanelOption();
        }

        public override void StateBegin()
        {
            initialPage.Initial();
        }

        public override void StateUpdate()
        {
            initialPage.Update();
        }

        public override void StateEnd()
        {
            initialPage.Release();
        }
    }
}
