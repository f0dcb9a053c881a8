// Stand-in for the Unity engine: an animator that records the state played; its normalized time runs 1.0 a second.
namespace UnityEngine
{
    public partial class RuntimeAnimatorController : Object { }

    public partial class AnimationClip : Object
    {
        /// <summary>
        /// A clip's length is always 1 second in this stub, whereas Unity gives the clip's real
        /// length in seconds.
        /// </summary>
        public float length { get { return 1f; } }
    }

    public partial struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public partial struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime { get; internal set; }
        /// <summary>
        /// IsName here matches only the exact state name given to Play; Unity also accepts the full
        /// path with the layer name, such as "Base Layer.Idle".
        /// </summary>
        public bool IsName(string name) { return state == name; }
    }

    public partial class Animator : Behaviour
    {
        string state;
        float playedAt, startNormalized;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            playedAt = Time.time;
            startNormalized = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { state = state, normalizedTime = state == null ? 0f : startNormalized + Time.time - playedAt };
        }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return new[] { new AnimatorClipInfo { clip = new AnimationClip { name = state } } };
        }
    }
}
