/*
 * Slides and turns Block in local space toward either Begin or End at fixed speeds.
 * ToggleTransform swaps the target, and Update moves a bounded step each frame so the change is
 * gradual.
 */
using UnityEngine;

public class PillarController : Controller
{
    public Transform Begin;
    public Transform End;
    public Transform Block;
    public float MoveSpeed = 1.0f;
    public float RotateSpeed = 20.0f;

    Transform mCurrent;

    void Awake()
    {
        // Block starts exactly on Begin, so the first toggle always heads to End.
        Block.localPosition = Begin.localPosition;
        Block.localRotation = Begin.localRotation;
        mCurrent = Begin;
    }

    public void ToggleTransform()
    {
        mCurrent = mCurrent == Begin ? End : Begin;
    }

    void Update()
    {
        // MoveTowards never overshoots. For example, at MoveSpeed 1 and 60 frames per second,
        // Block moves about 0.017 units per frame.
        Block.localPosition = Vector3.MoveTowards(Block.localPosition, mCurrent.localPosition, MoveSpeed * Time.deltaTime);
        Block.localRotation = Quaternion.RotateTowards(Block.localRotation, mCurrent.localRotation, RotateSpeed * Time.deltaTime);
    }
}
