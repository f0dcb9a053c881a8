/*
 * Task difficulty levels from 1, and the reward or progress kinds a task tracks.
 */
using UnityEngine;
namespace Shearing
{
    /// <summary>
    /// タスクの難易度
    /// </summary>
    public enum TaskLv
    {
        Easy = 1,
        Normal = 2,
        Hard = 3
    }

    public enum TypeInfo
    {
        /// <summary>
        /// Wool and GoldWool here match PropertyID's numbers, not ConsumeType's.
        /// </summary>
        Exp = 0,
        Wool = 1,
        GoldWool = 2,

        //項目が達成された判定
        GetWool = 3,    //0->1
        Shear = 4,      //0->1
        PlayerLv = 5,   //+1
    }
}
