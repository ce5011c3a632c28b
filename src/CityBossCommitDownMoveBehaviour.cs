/// <summary>
/// Forwards this animator state's enter, per-frame update and exit callbacks to the matching
/// CommitDownMove methods of the CityBossController in the inherited Interface field, which must be
/// assigned beforehand.
/// </summary>
public class CityBossCommitDownMoveBehaviour : CityBossStateMachineBehaviour
{
	public override void OnStateEnter(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
	{
		Interface.CommitDownMoveEnter();
	}

	public override void OnStateUpdate(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
	{
		Interface.CommitDownMoveUpdate();
	}

	public override void OnStateExit(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
	{
		Interface.CommitDownMoveExit();
	}
}
