/*
 * Base of a chain of input processers: Update runs this link's ProcessInput and calls the next
 * link only when it returns false. Release reaches the end first, so links release from last to
 * first.
 */
namespace Shearing
{
    public class IInputProcesser
    {
        private IInputProcesser nextProcesser;
        protected MapSceneManager _mapSceneManager;
        public IInputProcesser(MapSceneManager mapSceneManager)
        {
            _mapSceneManager = mapSceneManager;
            // Called from the base constructor, so an override runs before the derived
            // constructor's body has set its fields.
            InitialProcesser();
        }

        public void SetNextProcesser(IInputProcesser nextProcesser)
        {
            this.nextProcesser = nextProcesser;
        }

        public void Update()
        {
            if(!ProcessInput() && nextProcesser!= null)
            {
                nextProcesser.Update();
            }
        }

        public void Release()
        {
            if (nextProcesser != null)
            {
                nextProcesser.Release();
            }
            ReleaseProcesser();
        }

        protected virtual void InitialProcesser()
        {

        }

        protected virtual bool ProcessInput()
        {
            return false;
        }
        protected virtual void ReleaseProcesser()
        {

        }
    }
}
