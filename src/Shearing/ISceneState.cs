/*
 * Base class for scene states. Only subclasses can set the scene name, and they override the empty
 * begin, per-frame update and end hooks.
 */
namespace Shearing
{
    public class ISceneState
    {
        private string sceneName;

        public ISceneState() { }

        public string SceneName
        {
            get { return sceneName; }
            protected set
            {
                sceneName = value;
            }
        }

        public virtual void StateBegin()
        {
        }

        public virtual void StateUpdate()
        {
        }
        public virtual void StateEnd()
        {
        }
    }
}
