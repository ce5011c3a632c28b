/*
 * When the animator leaves this state, every Image under its object turns black and GameManager
 * loads the next scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoToBlackStateBehaviour : StateMachineBehaviour
{
  public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    var images = animator.gameObject.GetComponentsInChildren<Image>();

    foreach (var i in images)
    {
      i.color = Color.black;
    }

    Manager<GameManager>.Instance.GoToNextScene();
  }
}
