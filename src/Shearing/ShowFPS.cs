/*
 * Draws an on-screen label with the frame rate and the GPS location string. Update keeps a
 * smoothed frame time, and OnGUI refreshes the shown rate from it every twelfth call.
 */
using UnityEngine;

namespace Shearing
{
    [AddComponentMenu("Tallis's Toolkit v1.0/ShowFPS")]
    public class ShowFPS : MonoBehaviour
    {
        /// <summary>
        /// These fields are static, so every instance shares the counter and the smoothed time.
        /// </summary>
        private static float milliSecond;
        private static float fps;
        private static float deltaTime;
        private static int count = 0;
        void OnGUI()
        {
            // Post-increment: calls with count 0 to 10 do not refresh, and the call that sees 11
            // does; OnGUI can run several times per frame.
            if (count++ > 10)
            {
                count = 0;
                milliSecond = deltaTime * 1000.0f;
                fps = 1.0f / deltaTime;
            }
            string gpsinfo = GPSSystem.Instance().Location.ToString();
            string text = string.Format(" FPS: {0}", (int)fps + "\n" + gpsinfo);
            GUIStyle style = new GUIStyle();
            style.fontSize = 40;
            GUILayout.Label(text, style, GUILayout.MinWidth(300), GUILayout.MinHeight(200));
        }

        void Update()
        {
            // Moving average: each frame moves the value 10% of the way to the latest delta, e.g.
            // 0.02 towards 0.03 gives 0.021.
            deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        }
    }
}
