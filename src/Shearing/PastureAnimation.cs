/*
 * Defines a fixed set of animation entries, each pairing a resource path with a sound name. The
 * private constructor means the static fields declared here are the only instances there can be.
 */
using UnityEngine;

namespace Shearing
{
    public class PastureAnimation
    {

        private string animationPath;

        /// <summary>
        /// Both values are stored exactly as given.
        /// </summary>
        private PastureAnimation(string animationPath, string soundName)
        {
            this.animationPath = animationPath;
            this.soundName = soundName;
        }

        /// <summary>
        /// Each entry's sound name is the numeric suffix of its path, e.g. Animation_203 pairs
        /// "Animations/Animation_203" with "203".
        /// </summary>
        public static PastureAnimation Animation_101 = new PastureAnimation("Animations/Animation_101", "101");
        public static PastureAnimation Animation_102 = new PastureAnimation("Animations/Animation_102", "102");
        public static PastureAnimation Animation_103 = new PastureAnimation("Animations/Animation_103", "103");
        public static PastureAnimation Animation_104 = new PastureAnimation("Animations/Animation_104", "104");
        public static PastureAnimation Animation_105 = new PastureAnimation("Animations/Animation_105", "105");
        public static PastureAnimation Animation_106 = new PastureAnimation("Animations/Animation_106", "106");
        public static PastureAnimation Animation_107 = new PastureAnimation("Animations/Animation_107", "107");
        public static PastureAnimation Animation_201 = new PastureAnimation("Animations/Animation_201", "201");
        public static PastureAnimation Animation_202 = new PastureAnimation("Animations/Animation_202", "202");
        public static PastureAnimation Animation_203 = new PastureAnimation("Animations/Animation_203", "203");
        public static PastureAnimation Animation_204 = new PastureAnimation("Animations/Animation_204", "204");
        public static PastureAnimation Animation_205 = new PastureAnimation("Animations/Animation_205", "205");
        /// <summary>
        /// Readable anywhere, but only the constructor assigns it, so it stays fixed for each
        /// instance.
        /// </summary>
        public string soundName { get; private set; }
    }
}
