/*
 * Base class whose three empty virtual hooks GameManager calls as Initial, per-frame Update and
 * Release.
 */
using UnityEngine;

namespace Shearing
{
    public class IGameSystem
    {
        public bool Enable = true;

        public IGameSystem()
    {
    }

        public virtual void Initial()
        {

        }

        public virtual void Update()
    {
    }

        public virtual void Release()
        {

        }

    }
}
