/*
 * Holds a single method code, clickPasture, numbered zero.
 */
using UnityEngine;

namespace Shearing
{
    public enum Methodcodes
    {
        clickPasture = 0


    }
}
