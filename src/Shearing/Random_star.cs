/*
 * Replays a star animation at a random point. Between plays it waits the clip time of 1.9 seconds
 * plus an extra pause of 0 to 3 whole seconds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    public class Random_star : MonoBehaviour
    {
        [SerializeField]
        private Animator anim;
        [SerializeField]
        private Transform starTrans;

        private float timer = 0;
        private float randomTime = 0;
        private float animTime = 1.9f;
        
        // Use this for initialization
        void Awake()
        {
            anim.Play("star");
            timer = 0;
            // Picks a point within a 1280 by 720 area centred on the parent's origin.
            starTrans.localPosition = new Vector3(Random.Range(1280 / 2, -1280 / 2), Random.Range(720 / 2, -720 / 2), 0);
        }

        // Update is called once per frame
        void Update()
        {
            timer = timer + Time.deltaTime;
            // e.g. with an extra wait of 2, the star moves and replays once more than 3.9 seconds
            // have passed.
            if (timer > animTime + randomTime)
            {
                timer = 0;
                starTrans.localPosition = new Vector3(Random.Range(1280 / 2, -1280 / 2), Random.Range(720 / 2, -720 / 2), 0);
                // The integer overload gives 0, 1, 2 or 3.
                randomTime = Random.Range(0, 4);
                anim.Play("star");
               
            }    
        }
    }
}
