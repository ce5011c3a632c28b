using UnityEngine;

/// <summary>
/// Binds the sprite to draw inside the line renderer rather than using tiling.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class SpriteLineRenderer : MonoBehaviour
{
    public Sprite Sprite;

    private const string MAINTEX = "_MainTex";
    private const string OFFSETANDSIZE = "_OffsetAndSize";

    private LineRenderer mRenderer;

    private void Awake()
    {
        mRenderer = GetComponent<LineRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Sprite == null)
            return;

        // Material properties need to be queried every time, too.
        Material mat = mRenderer.material;
        Rect spriteRect = Sprite.rect;
        Texture2D atlas = Sprite.texture;

        // Offset and size in 0..1 atlas space: a 32x32 sprite at (64,0) in a 256x256 atlas gives
        // (0.25, 0, 0.125, 0.125).
        Vector4 textureOffset = new Vector4(spriteRect.position.x / atlas.width,spriteRect.position.y / atlas.height,spriteRect.size.x / atlas.width,spriteRect.size.y / atlas.height);
        mat.SetTexture(MAINTEX, atlas);
        // Set just the subspace of the atlas where the texture is.
        mat.SetVector(OFFSETANDSIZE, textureOffset);
    }
}
