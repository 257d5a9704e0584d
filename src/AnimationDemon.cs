/*
 * Plays a fixed sequence on this object's Animator, setting the Fight trigger after 8 seconds and
 * the Death trigger after 14. Both coroutines start together in Start, so each delay counts from
 * Start, not from the previous trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimationDemon : MonoBehaviour
{
    Animator m_anim;
    // Start is called before the first frame update
    void Start()
    {
        m_anim = GetComponent<Animator>();
        StartCoroutine(triggerAnimation(8, "Fight"));
        StartCoroutine(triggerAnimation(14, "Death"));
    }

    IEnumerator triggerAnimation(float _time, string _triggerAnim)
    {
        yield return new WaitForSeconds(_time);
        m_anim.SetTrigger(_triggerAnim);
        Debug.Log("anim" + _triggerAnim);
    }
}
