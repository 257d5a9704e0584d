/*
 * Relays animation events from this animated object to the PlayerController on the root object. At
 * start it adds a spear-throw event to each animator clip whose name contains "Throw" and has no
 * events yet, so the throw runs through ThrowSpear at a fixed point in the clip.
 */
using UnityEngine;

public class AnimEvenPlayer : MonoBehaviour
{

    private Animator m_anim;
    private PlayerController player;

    // Start is called before the first frame update
    void Start()
    {
        m_anim = GetComponent<Animator>();
        player = transform.root.gameObject.GetComponent<PlayerController>();
        AnimationEvent m_event= new AnimationEvent();
        //Evento para la lanza
        for (int i = 0; i < m_anim.runtimeAnimatorController.animationClips.Length; i++)
        {

            // Clips that already carry any event are skipped, so a clip given the throw event once
            // does not get a second copy when Start runs again.
            if (m_anim.runtimeAnimatorController.animationClips[i].name.Contains("Throw") && m_anim.runtimeAnimatorController.animationClips[i].events.Length == 0)
            {
                m_event.functionName = "ThrowSpear";
                // The time is in seconds from the start of the clip.
                m_event.time = 1.8f;
                m_anim.runtimeAnimatorController.animationClips[i].AddEvent(m_event);
            }
        
        }

    }

    public void ThrowSpear()
    {
        player.ThrowSpearInServer();
    }

    public void PlayStepSound()
    {
        player.PlayStepSound();
    }

    public void PlayAttackSound()
    {
        player.PlayAttackSound();
    }

    public void PlayEatSound()
    {
        player.PlayEatSound();
    }



}
