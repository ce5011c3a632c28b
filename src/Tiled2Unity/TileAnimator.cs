using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Tiled2Unity
{
    /// <summary>
    /// Herein lies the magic to animate stacked sprites.
    /// I'm exploting the fact that stacked renderers are ordered by their Z coords.
    /// By default the script will make sure the sprite is only ever visible at one frame/time.
    /// You can change the animation frame by adjusting the timer.
    /// </summary>
    public class TileAnimator : MonoBehaviour
    {
        public float StartTime = -1f; // When to display the tile (default to invalid)
        public float Duration = -1f; // Length of time this tile is shown (default to invalid)
        /// <summary>
        /// At zero or below, the timer never wraps and the animation plays once.
        /// </summary>
        public float TotalAnimationTime = -1f; // Length of entire animation (default to invalid)

        private float timer; // Time keeping of current animation
        private MeshRenderer meshRenderer; // Our mesh

        void Awake()
        {
            this.meshRenderer = this.GetComponent<MeshRenderer>();
        }

        void Start()
        {
            this.timer = 0;
        }

        void Update()
        {
            this.timer += Time.deltaTime;

            // Roll over the timer by incrimenting it instead of zeroing it
            while (this.TotalAnimationTime > 0 && this.timer > this.TotalAnimationTime)
            {
                // Subtracting keeps the overshoot so frames stay in phase. Example: total 1.0 and
                // timer 1.3 give 0.3. The loop also covers frames longer than a whole cycle.
                this.timer -= this.TotalAnimationTime;
            }

            // Visible in [StartTime, StartTime + Duration). With the -1 defaults the window is
            // [-1, -2), so the tile never shows.
            this.meshRenderer.enabled = ((this.timer >= this.StartTime) && (this.timer < (this.StartTime + this.Duration)));
        }
    }
}
