using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Tiled2Unity
{
    public class TiledInitialShaderProperties : MonoBehaviour
    {
        // If we're going to animate tiles we'll need to change the shader properties.
        // Note that we must create a new material here so that we don't change the opacity of the sprite wholesale.

        [Range(0.0f, 1.0f)]
        public float InitialOpacity = 1;

        void Awake()
        {
            MeshRenderer meshRenderer = this.gameObject.GetComponent<MeshRenderer>();
            // Exactly 1 skips the change. Reading .material gives the renderer its own material
            // copy, so untouched tiles never get one.
            if (this.InitialOpacity != 1)
            {
                if (meshRenderer.material.HasProperty("_Color"))
                {
                    // A white tint leaves the colour as it is and changes only alpha.
                    meshRenderer.material.SetColor("_Color", new Color(1, 1, 1, this.InitialOpacity));
                }
            }
        }
    }
} // end namespace
