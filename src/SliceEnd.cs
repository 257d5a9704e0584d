/*
 * Animator state behaviour. On entering the state it sets its layer to full weight and, while the
 * root player's active special skill is AttackSpeed, sets the animator speed to the bonus. On exit
 * it sets the weight back to zero and restores the saved speed.
 */
using UnityEngine;

public class SliceEnd : StateMachineBehaviour
{

    private GameObject player;
    private float SpeedAnim;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetLayerWeight(layerIndex, 1);
        // Saved before any change so that OnStateExit can restore it. The speed applies to the
        // whole animator, not only this layer.
        SpeedAnim = animator.speed;
        player = animator.gameObject.transform.root.gameObject;
        if (player.GetComponent<PlayerHability>().isSpecialSkillActive() && player.GetComponent<PlayerHability>().GetSpecialSkillPlayer().enumSkills == Skills.AttackSpeed)
            animator.speed = ((float)player.GetComponent<PlayerHability>().GetAttackSpeedBonus());
    }
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetLayerWeight(layerIndex, 0);
        animator.speed = SpeedAnim;
    }

}
