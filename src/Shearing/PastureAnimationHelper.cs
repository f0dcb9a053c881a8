/*
 * Plays a one-shot UI animation and sound for an item, then calls back once the clip has run. A
 * single Animator is created from a prefab on first use and kept in static state for later calls.
 * Each call reactivates it, brings it to the front and swaps in a controller chosen by the item's
 * id, with 10000 added for the failure variant. A coroutine started through TaskHelper then waits
 * out the clip's length.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Shearing
{
    public class PastureAnimationHelper
    {
        private static Animator animator;
        private static AnimatorStateInfo animStateInfo;

        public static void PlayAnimation(Property item, Action onResult = null, bool success = true)
        {
            AudioManager.PlayItemSound(item.animation.soundName, success);

            if (animator == null)
            {
                // Created once under the canvas and reused; later calls only reactivate it.
                animator = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_Anim/UI_ItemAnim"), UITool.CanvasGo.transform).GetComponent<Animator>();
                animStateInfo = animator.GetCurrentAnimatorStateInfo(0);
            }
            animator.gameObject.SetActive(true);
            animator.transform.SetAsLastSibling();

            if (success)
            {
                // e.g. id 5 loads "Animations/Anim_item_5" and plays state "5"; on failure the
                // same id gives "Anim_item_10005" and state "10005".
                animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/Anim_item_" + (int) item.propertyId);
                animator.Play((int) item.propertyId + "", 0, 0);
            }
            else
            {
                animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/Anim_item_" + ((int) item.propertyId+10000));
                animator.Play((int)item.propertyId + 10000 + "", 0, 0);
            }
            // TaskHelper must already be constructed, because its static StartCoroutine goes
            // through the stored instance.
            TaskHelper.StartCoroutine(WaitAnimEnd(onResult));
        }

        private static System.Collections.IEnumerator WaitAnimEnd(Action onResult)
        {
            // Waits one second before reading the clip, then waits the remainder, so the total
            // matches the clip length; a clip shorter than one second still takes about one
            // second.
            yield return new WaitForSeconds(1.0f);
            float time = animator.GetCurrentAnimatorClipInfo(0)[0].clip.length;
            yield return new WaitForSeconds(time - 1);
            if (onResult != null)
            {
                onResult();
            }
        }
    }
}
