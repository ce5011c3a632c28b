using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Tiled2Unity
{
    // Pieces are parented under a GameObject with this component.
    // The user is asked to finish import and then remove
    // this component when done.
    public class ImportBehaviour : MonoBehaviour
    {
        // If we stumble across this object in a running scene it means import
        // was not finished properly.

        public string ImportName;

        /// <summary>
        /// Logs an error every frame while the component stays in a scene, so an unfinished import
        /// is visible in the console.
        /// </summary>
        void Update()
        {
            // Should not update if import finished properly
            Debug.LogError(String.Format("ImportBehaviour {0} left in scene after importing. Check if import was successful and remove this object from scene {1}", ImportName, gameObject.name));
        }
    }

    // Marker component exposing the sorting layer information in the exported prefabs.
    public class SortingLayerExposed : MonoBehaviour
    {
    }
}
