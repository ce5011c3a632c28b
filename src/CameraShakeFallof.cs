/// <summary>
/// Names two falloff kinds for camera shake: linear and quadratic.
/// </summary>
enum CameraShakeFallof
{
    Linear,
    Quadratic
}
