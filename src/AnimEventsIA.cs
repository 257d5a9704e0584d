/*
 * Forwards parameterless calls on this object to gameplay components on its parent object. The
 * Boss methods assume the parent has a Boss, since GetComponent returns null otherwise and the
 * call then throws. AIAttack and PlayStepSound instead test which creature component the parent
 * has and call the first one they find, so they do nothing when none match.
 */
using UnityEngine;

public class AnimEventsIA : MonoBehaviour
{
    void BossRoar()
    {
        transform.parent.gameObject.GetComponent<Boss>().FinisedSpawning();
    }

    void BossActivateHitbox()
    {
        transform.parent.gameObject.GetComponent<Boss>().ActivateHitbox();
    }

    void BossDeactivateHitbox()
    {
        transform.parent.gameObject.GetComponent<Boss>().DeactivateHitbox();
    }

    void BossEndAttack()
    {
        transform.parent.gameObject.GetComponent<Boss>().FinishedAttack();
    }

    void AIAttack()
    {
        // Wolf is tested before CreatureX, so a parent with both only gets the Wolf attack, and a
        // parent with neither gets no call at all.
        if (transform.parent.gameObject.GetComponent<Wolf>())
        {
            transform.parent.gameObject.GetComponent<Wolf>().AIAttack();
        }
        else if (transform.parent.gameObject.GetComponent<CreatureX>())
        {
            transform.parent.gameObject.GetComponent<CreatureX>().AIAttack();
        }
    }

    void BossJumpSound()
    {
        transform.parent.gameObject.GetComponent<Boss>().PlayJumpIA();
    }

    void BossLandSound()
    {
        transform.parent.gameObject.GetComponent<Boss>().PlayLandIA();
    }

    void BossRoarSound()
    {
        transform.parent.gameObject.GetComponent<Boss>().PlayRoarIA();
    }

    void BossBackAttackSound()
    {
        transform.parent.gameObject.GetComponent<Boss>().PlayBackAttackSound();
    }

    void BossFrontAttackSound()
    {
        transform.parent.gameObject.GetComponent<Boss>().PlayFrontAttackSound();
    }

    public void PlayStepSound()
    {
        // The checks run in the order Goat, Wolf, CreatureX, Boss, and each match returns at once,
        // so exactly one step sound plays even if the parent has several of these components.
        if (transform.parent.gameObject.GetComponent<Goat>())
        {
            transform.parent.gameObject.GetComponent<Goat>().PlayStepSound();
            return;
        }
        if (transform.parent.gameObject.GetComponent<Wolf>())
        {
            transform.parent.gameObject.GetComponent<Wolf>().PlayStepSound();
            return;
        }
        if (transform.parent.gameObject.GetComponent<CreatureX>())
        {
            transform.parent.gameObject.GetComponent<CreatureX>().PlayStepSound();
            return;
        }
        if (transform.parent.gameObject.GetComponent<Boss>())
        {
            transform.parent.gameObject.GetComponent<Boss>().PlayStepSound();
            return;
        }
    }
}
