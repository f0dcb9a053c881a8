/*
 * Base for map scene systems: keeps the MapSceneManager for subclasses and offers empty Initial,
 * Update and Release hooks to override.
 */
namespace Shearing
{
    public class IMapSceneSystem
    {
        protected MapSceneManager _mapSceneManager;
        private MapSceneManager mapSceneManager;
        public IMapSceneSystem(MapSceneManager mapSceneManager)
        {
            _mapSceneManager = mapSceneManager;
        }

        public virtual void Initial() { }
        public virtual void Update() { }


        public virtual void Release() { }

    }
}
