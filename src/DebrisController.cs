/*
 * Collects every Rigidbody on this object and its children when the object starts. Two seconds
 * later it freezes all their positions and rotations, so the pieces move under physics only during
 * that window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 控制城墙碎片
/// </summary>
public class DebrisController : MonoBehaviour
{
    Rigidbody[] rigidbodies;
    // Use this for initialization
    void Start()
    {
        rigidbodies = this.gameObject.GetComponentsInChildren<Rigidbody>();
        StartCoroutine(Delay());
        
    }
    IEnumerator Delay()
    {
        yield return new WaitForSeconds(2);
        foreach (Rigidbody r in rigidbodies)
        {
            r.constraints = RigidbodyConstraints.FreezeAll;
            
        }
    }
    private void OnCollisionExit(Collision collision)
    {
    }
    private void FixedUpdate()
    {
       
    }
}
