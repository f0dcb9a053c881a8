/*
 * UI Text whose preferred width is capped at LineWidthThreshold, so layout components that size it
 * by preferredWidth stop widening it past that value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    public class ExtendText : Text
    {
        [SerializeField]
        private float m_lineWidthThreshold = 300;
        

        public override float preferredWidth
        {
            get
            {
                // Example with the default 300: a text whose natural width is 450 reports 300, and
                // one at 120 reports 120.
                if (LineWidthThreshold < base.preferredWidth)
                {
                    return LineWidthThreshold;
                }
                else
                {
                    return base.preferredWidth;
                }
            }
        }

        public float LineWidthThreshold
        {
            get { return m_lineWidthThreshold; }
            set { m_lineWidthThreshold = value; }
        }
    }
}
