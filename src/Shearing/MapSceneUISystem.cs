/*
 * Builds the map scene's user interface: the constructor points UITool at the scene object named
 * "Canvas" and creates UI_Main, then Initial, Update and Release pass straight through to it.
 */
using UnityEngine;

namespace Shearing
{
    public class MapSceneUISystem : IMapSceneSystem
    {
        public UI_Main mapSceneMainUI;

        public MapSceneUISystem(MapSceneManager mapSceneManager) : base(mapSceneManager)
        {
            UITool.SetCanvas(GameObject.Find("Canvas"));

            mapSceneMainUI = new UI_Main(_mapSceneManager);
        }

        public override void Initial()
        {
            mapSceneMainUI.Initial();
        }

        public override void Update()
        {
            mapSceneMainUI.Update();
        }

        public override void Release()
        {
            mapSceneMainUI.Release();
        }
    }
}
