using UnityEngine;
using UnityEngine.VR;

namespace VRStandardAssets.Examples
{
    // A simple controller to ensure that Sponza is rendered at high quality. Sponza
    // can cause a noticeable shimmer in lower quality settings.
    public class ExampleRenderScale : MonoBehaviour
    {
        [SerializeField] private float m_RenderScale = 1.5f;               // VR render scale. 
        
        
        private void Start ()
        {
            // Set once here. Values above 1 render the eye textures at higher resolution.
            VRSettings.renderScale = m_RenderScale;
        }
    }
}
