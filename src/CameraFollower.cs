using UnityStandardAssets.ImageEffects;
using UnityEngine;

/// <summary>
/// Camera follower.
/// </summary>
[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(Rigidbody2D))]
public class CameraFollower : MonoBehaviour
{
    #region Public Data

    /// <summary>
    /// Invisible wall that constraints the camera from the left.
    /// </summary>
    public BoxCollider2D LeftInvisibleWall;

    /// <summary>
    /// Invisible wall that constraints the camera from the right.
    /// </summary>
    public BoxCollider2D RightInvisibleWall;

    /// <summary>
    /// The speed at which the camera follows the target.
    /// </summary>
    [Tooltip("The speed at which the camera follows the target.")]
    public Vector2 FollowSpeed;

    /// <summary>
    /// The current intensity of the shake effect.
    /// </summary>
    [Tooltip("The current intensity of the shake effect. Simply add a value to this to make the camera shake.")]
    public float ShakeIntensity;
    #endregion
    #region Protected Data

    /// <summary>
    /// The target object to follow.
    /// </summary>
    [SerializeField, HideInInspector]
    GameObject mTarget;

    /// <summary>
    /// The player.
    /// Not the game object. Used for transition effects and whatnot.
    /// </summary>
    [SerializeField, HideInInspector]
    GameObject mPlayer;

    /// <summary>
    /// True if the camera sees the invisible wall bounds.
    /// </summary>
    [SerializeField, HideInInspector]
    bool mInvisibleWallBounds;

    /// <summary>
    /// The transform of this camera.
    /// </summary>
    private Transform mTransform;

    /// <summary>
    /// The camera.
    /// </summary>
    private Camera mCamera;

    /// <summary>
    /// The rigidbody.
    /// </summary>
    private Rigidbody2D mRigidbody;

    /// <summary>
    /// World bounds. Retrieved from Game instance.
    /// </summary>
    private Bounds mWorldBounds;

    /// <summary>
    /// The camera bounds. Updated per frame.
    /// </summary>
    private Bounds mCameraBounds;

    /// <summary>
    /// The player's collider.
    /// </summary>
    private Collider2D mPlayerCollider;

    /// <summary>
    /// The grayscale. Obtained automatically via GetComponent.
    /// </summary>
    private Grayscale mGrayscale;

    /// <summary>
    /// Where the camera will try to get to.
    /// </summary>
    private Vector2 mTargetPos;

    /// <summary>
    /// Vertical colliders used for camera.
    /// </summary>
    private BoxCollider2D[] mVerticalColliders;

    /// <summary>
    /// Actual orientation deviation is private but have public property accessors.
    /// </summary>
    [HideInInspector, SerializeField]
    private float mOrientationDeviation;

    /// <summary>
    /// Adjusts how quickly the deviation moves out baby.
    /// </summary>
    [HideInInspector, SerializeField]
    private float mOrientationEaseIn;
    #endregion
    #region Public Member Properties

    /// <summary>
    /// Gets or sets a value indicating whether SEE the invisible wall bounds.
    /// </summary>
    public bool InvisibleWallBounds
    {
        get
        {
            return mInvisibleWallBounds;
        }
        set
        {
            mInvisibleWallBounds = value;

            if(LeftInvisibleWall)
            {
                LeftInvisibleWall.enabled = value;

                // Update offset
                if(value)
                {
                    // Each wall is offset half of the camera's width plus half of its own 1-unit
                    // width, so its inner face lines up with the edge of the view.
                    LeftInvisibleWall.offset = (0.5f + mCameraBounds.extents.x) * Vector2.left;
                }
            }

            if(RightInvisibleWall)
            {
                RightInvisibleWall.enabled = value;

                if(value)
                {
                    RightInvisibleWall.offset = (0.5f + mCameraBounds.extents.x) * Vector2.right;
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating the orientation deviation. This is the offset
    /// the camera must maintain w.r.t. the orientation of the target. That is, a fraction
    /// of half of the width of the camera.
    /// </summary>
    public float OrientationDeviation
    {
        get
        {
            return mOrientationDeviation;
        }
        set
        {
            mOrientationDeviation = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating the ease in of the orientation. See OrientationDeviation.
    /// </summary>
    public float OrientationEaseIn
    {
        get
        {
            return mOrientationEaseIn;
        }
        set
        {
            mOrientationEaseIn = value;
        }
    }

    /// <summary>
    /// Gets or sets target object. The camera will move towards this object's position with some
    /// deviation dependent on facing direction.
    /// </summary>
    public GameObject Target
    {
        get
        {
            return mTarget;
        }

        set
        {
            mTarget = value;
        }
    }
    #endregion
    #region Public Member Methods

    /// <summary>
    /// Enables the grayscale on the camera.
    /// </summary>
    public void EnableGrayscale()
    {
        mGrayscale.enabled = true;
    }

    /// <summary>
    /// Disables the grayscale on the camera.
    /// </summary>
    public void DisableGrayscale()
    {
        mGrayscale.enabled = false;
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    public void Awake()
    {
        mTransform = GetComponent<Transform>();
        mCamera = GetComponent<Camera>();
        mRigidbody = GetComponent<Rigidbody2D>();
        mGrayscale = GetComponent<Grayscale>();

        // Forces the camera to within default z bounds.
        mTransform.localPosition = new Vector3(mTransform.localPosition.x, mTransform.localPosition.y, WorldUtilities.DefaultCameraZValue);
    }
    #endregion
    #region Protected Member Methods
    /// <summary>
    /// Start this instance. Sets the target, gets references, etc.
    /// </summary>
    public void Start()
    {
        // Get player for zoom effects.
        mPlayer = Manager<GameManager>.Instance.Players[0];

        // Just some failsafe in case we forget to set the target.
        if(!Target)
        {
            Debug.LogFormat("{0}: No target to follow. Will set target to first player.", gameObject);
            Target = mPlayer;
        }

        // Get world bounds, accomodating for persisted states.
        mWorldBounds = Manager<GameManager>.Instance.WorldBounds;

        // Target position might be deviated.
        mTargetPos = (Vector2)mTarget.transform.position + OrientationDeviation * mCameraBounds.extents.x * (Vector2)mTarget.transform.right;

        // Set the size of the invisible walls if they exist
        Vector2 invisibleWallSize = new Vector2(1, 2 * mWorldBounds.size.y);
        if(LeftInvisibleWall)
        {
            LeftInvisibleWall.size = invisibleWallSize;
        }

        if(RightInvisibleWall)
        {
            RightInvisibleWall.size = invisibleWallSize;
        }
    }
    #endregion
    #region Private Member Methods
    /// <summary>
    /// More physics handling.
    /// </summary>
    public void LateUpdate()
    {
        float oldWidth = mCameraBounds.size.x;

        // Calculates the camera's bounds in world space; dependent on field of view and camera's distance from the target.
        float distToTarget = Mathf.Abs(WorldUtilities.DefaultZValue - mTransform.position.z);
        float height = 2.0f * distToTarget * Mathf.Tan(mCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float width = height * mCamera.aspect;

        // Clamp to aspect.
        if(height > mWorldBounds.size.y)
        {
            // If the view is taller than the world, the field of view is narrowed so the height
            // exactly matches the world height.
            mCamera.fieldOfView = Mathf.Atan(mWorldBounds.size.y / (2.0f * distToTarget)) * 2.0f * Mathf.Rad2Deg;
            height = 2.0f * distToTarget * Mathf.Tan(mCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            width = height * mCamera.aspect;
        }

        // Clamp to world width since the camera aspect might not make the world confined by the world's height.
        if (width > mWorldBounds.size.x)
        {
            // The same for width, taking the aspect into account, so neither side of the view
            // shows outside the world.
            mCamera.fieldOfView = Mathf.Atan(mWorldBounds.size.x / (2.0f * distToTarget * mCamera.aspect)) * 2.0f * Mathf.Rad2Deg;
            height = 2.0f * distToTarget * Mathf.Tan(mCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            width = height * mCamera.aspect;
        }

        // Handle movement via physics.
        Vector2 targetVelocity = Vector2.zero;
        if (mTarget != null)
        {
            // The bounds are centred on the target, not on the camera; only their extents are used
            // for clamping and wall offsets.
            mCameraBounds = new Bounds(new Vector3(mTarget.transform.position.x, mTarget.transform.position.y, WorldUtilities.DefaultZValue), new Vector3(width, height));

            Vector2 targetPos = (Vector2)mTarget.transform.position + OrientationDeviation * mCameraBounds.extents.x * (Vector2)mTarget.transform.right;

            // Moving orientation. Move the target towards the displacement.
            mTargetPos = Vector2.MoveTowards(mTargetPos, targetPos, OrientationEaseIn);

            // We want to be closer to the target as we are far away
            Vector2 toTarget = mTargetPos - (Vector2)mTransform.position;

            // Target position needs further transformations.
            targetVelocity += Vector2.Scale(FollowSpeed, toTarget);
        }

        // Handle shake
        Vector3 tempLocalPos = mTransform.localPosition;
        // Shake is capped at 4 and decays by 4 times its value per second, roughly exponential
        // decay at this frame step.
        ShakeIntensity = Mathf.Min(4.0f, ShakeIntensity);
        if(ShakeIntensity > 0.00001f)
        {
            // Logic to limit camera shaking.
            ShakeIntensity -= (4 * ShakeIntensity * Time.deltaTime);
            Vector2 offsetDir = UnityEngine.Random.insideUnitCircle;
            targetVelocity += 10 * ShakeIntensity * offsetDir;
        }
        else
        {
            ShakeIntensity = 0.0f;
        }

        // Handle camera restraints in terms of world bounds.
        mRigidbody.velocity = targetVelocity;
        // The clamp acts on the position from before this frame's velocity is applied, so the
        // physics step can still carry the camera slightly past the world edge for a frame.
        tempLocalPos.x = Mathf.Clamp(tempLocalPos.x, mWorldBounds.center.x - mWorldBounds.extents.x + mCameraBounds.extents.x, mWorldBounds.center.x + mWorldBounds.extents.x - mCameraBounds.extents.x);
        tempLocalPos.y = Mathf.Clamp(tempLocalPos.y, mWorldBounds.center.y - mWorldBounds.extents.y + mCameraBounds.extents.y, mWorldBounds.center.y + mWorldBounds.extents.y - mCameraBounds.extents.y);  
        mTransform.localPosition = tempLocalPos;

        // Update the boundaries on the invisible walls. Due to physics lag, this needs to be done every frame while we're sliding open.
        if(InvisibleWallBounds && oldWidth != width)
        {
            if(RightInvisibleWall)
                RightInvisibleWall.offset = (0.5f + mCameraBounds.extents.x) * Vector2.right;
            if(LeftInvisibleWall)
                LeftInvisibleWall.offset = (0.5f + mCameraBounds.extents.x) * Vector2.left;
        }
    }
    #endregion
}
