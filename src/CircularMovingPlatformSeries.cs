using UnityEngine;

/// <summary>
/// Circular moving platform series.
/// </summary>
[ExecuteInEditMode]
public class CircularMovingPlatformSeries : MonoBehaviour
{
    #region Public Data

    /// <summary>
    /// Master reverse.
    /// </summary>
    public bool MasterReverse;

    /// <summary>
    /// Master time offset.
    /// </summary>
    public float MasterOffset;

    /// <summary>
    /// Reverse the i'th child.
    /// </summary>
    public bool[] Reverses;

    /// <summary>
    /// The periods.
    /// </summary>
    public float[] Periods;

    /// <summary>
    /// Time offsets.
    /// </summary>
    public float[] TimeOffsets;

    /// <summary>
    /// The radii.
    /// </summary>
    public float[] Radii;

    /// <summary>
    /// Center.
    /// </summary>
    [HideInInspector]
    public Vector2 Center;

    /// <summary>
    /// The child prefabs.
    /// </summary>
    public GameObject[] ChildPrefabs;
    #endregion
    #region Protected Data

    /// <summary>
    /// Children this instance has spawned. Cache since we will use them every frame..
    /// </summary>
    private GameObject[] mChildren;

    /// <summary>
    /// The rigidbodies attached to the childrens.
    /// </summary>
    private Rigidbody2D[] mRigidbodies;

    /// <summary>
    /// The radius of the circular motion.
    /// </summary>
    [Tooltip("The radius of the circular motion.")]
    public float MasterRadius = 8.0f;

    /// <summary>
    /// The total period of the motion.
    /// </summary>
    public float MasterPeriod = 8.0f;

    /// <summary>
    /// The number of things in the series.
    /// </summary>
    public int Count = 2;
    #endregion
    #region Protected Member Methods

    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
        // Get the center. Other platforms will rotate about this.
        Center = transform.position;

        // Children are spawned only in play: copies spawned in the editor would stay in the scene.
        if (!Application.isPlaying)
            return;

        // Allocate arrays
        mChildren = new GameObject[Count];
        // Count sets the size of the arrays. Periods, Radii, TimeOffsets, Reverses and ChildPrefabs
        // each need at least Count entries, or spawning or moving throws.
        mRigidbodies = new Rigidbody2D[Count];

        // Spawn the prefab.
        for(int i = 0; i < Count; ++i)
        {
            MakeChild(i);
        }

        // Center of spawned can be no longer at (0, 0).
        Center = transform.position;
    }

    /// <summary>
    /// Make the i'th child.
    /// </summary>
    /// <param name="i"></param>
    private void MakeChild(int i)
    {
        // Don't really need a poolable component or anything here.
        mChildren[i] = Instantiate(ChildPrefabs[i]);
        // Each child needs a Rigidbody2D; without one, MoveChild throws every physics step.
        mRigidbodies[i] = mChildren[i].GetComponent<Rigidbody2D>();

        // Moving platform must have physics disabled so this object can move the position instead.
        var moveBehav = mChildren[i].GetComponent<MovingPlatformBehaviour>();
        if(moveBehav != null)
        {
            // Its own movement is switched off so that only MovePosition from this series sets
            // where it is.
            moveBehav.enabled = false;
        }
    }

    /// <summary>
    /// Move the specified i'th child.
    /// </summary>
    /// <param name="i"></param>
    private void MoveChild(int i)
    {
        // Calculate what angle each component should have.
        float masterTheta = Time.time * 2 * Mathf.PI / MasterPeriod + MasterOffset + i * 2f * Mathf.PI / Count;
        // Each child also circles its own point on the main circle. MasterReverse and Reverses[i]
        // negate y, which turns the main circle and the child's circle the other way round.
        float childTheta = Time.time * 2 * Mathf.PI / Periods[i];

        Vector2 on1 = new Vector2(MasterRadius * Mathf.Cos(masterTheta), (MasterReverse ? -1.0f : 1.0f) * MasterRadius * Mathf.Sin(masterTheta));
        Vector2 on2 = new Vector2(Radii[i] * Mathf.Cos(TimeOffsets[i] + childTheta), (Reverses[i] ? -1.0f : 1.0f) * Radii[i] * Mathf.Sin(TimeOffsets[i] + childTheta));

        mRigidbodies[i].MovePosition(Center + on1 + on2);
    }

    /// <summary>
    /// Moves every child each physics step.
    /// </summary>
    private void FixedUpdate()
    {
        for(int i = 0; i < Count; ++i)
        {
            MoveChild(i);
        }
    }
    #endregion
}
