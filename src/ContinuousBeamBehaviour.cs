using UnityEngine;

/// <summary>
/// The continuous beam reaches some fixed unit and therefore is difficult to dodge. Consists of
/// a shrinking beam root and a variable length beam that has the actual damage.
/// </summary>
public class ContinuousBeamBehaviour : MonoBehaviour, IHasOwner<GameObject>
{
    #region Public Data

    /// <summary>
    /// How far the beam extends out if there are no obstructions.
    /// </summary>
    public float MaxDistance;

    /// <summary>
    /// The objects to ignore
    /// </summary>
    public LayerMask Ignore;

    /// <summary>
    /// The fixed part of the beam.
    /// </summary>
    public ContinuousDamageGiver FixedBase;

    /// <summary>
    /// The variable beam scales towards some calculated length.
    /// </summary>
    public ContinuousDamageGiver Beam;

    /// <summary>
    /// Variable beam itself.
    /// </summary>
    public Transform VariableBeam;
    #endregion
    #region Protected Data
    /// <summary>
    /// Fixed animator.
    /// </summary>
    private BeamAnimatorController mFixedBaseAnim;

    /// <summary>
    /// Beam animator.
    /// </summary>
    private BeamAnimatorController mBeamAnim;

    /// <summary>
    /// The owner.
    /// </summary>
    private GameObject mOwner;
    #endregion
    #region IHasOwner Methods
    public void SetOwner(GameObject newOwner)
    {
        mOwner = newOwner;
        FixedBase.SetOwner(newOwner);
        Beam.SetOwner(newOwner);
    }

    public GameObject GetOwner()
    {
        return mOwner;
    }
    #endregion
    #region Public Member Methods
    /// <summary>
    /// Interrupts the beam and shrinks the fixed and actual beam.
    /// </summary>
    public void Close()
    {
        mBeamAnim.Shrink();
        mFixedBaseAnim.Shrink();
    }
    #endregion
    #region Protected Member Methods

    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
        mFixedBaseAnim = FixedBase.GetComponent<BeamAnimatorController>();
        mBeamAnim = Beam.GetComponent<BeamAnimatorController>();
    }

    /// <summary>
    /// Called when the beam starts growing.
    /// </summary>
    private void OnEnable()
    {
        // Enable children
        Beam.gameObject.SetActive(true);
        FixedBase.gameObject.SetActive(true);

        // Calculate the distance to the nearest obstacle.
        RaycastHit2D hit = WorldUtilities.Raycast(transform, MaxDistance, ~Ignore);
        // A miss gives the full MaxDistance. The length is measured only when the beam is enabled,
        // so it does not change for obstacles that move afterwards.
        float dist = hit ? hit.distance : MaxDistance;

        // The beam itself should begin where the fixed part ends.
        float extension = dist - VariableBeam.localPosition.x;

        // Clamps at 0 when we're really close to something. Transitions between fixed and variable are kinda rough, but
        // minimized in the animator controllers since the fixed part is animated to be more fluid towards the base.
        VariableBeam.localScale = new Vector3(Mathf.Max(0.0f, extension), 1.0f, 1.0f);
    }
    #endregion
}
