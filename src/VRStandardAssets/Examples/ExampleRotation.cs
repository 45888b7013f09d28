using UnityEngine;
using UnityEngine.VR;

namespace VRStandardAssets.Examples
{
    // This class controls the gentle oscillating rotation around the Y axis of the scene in VR.
    public class ExampleRotation : MonoBehaviour
    {
        [SerializeField] private float m_Damping = 0.2f;                   // How smoothly the example rotates
        [SerializeField] private float m_MaxYRotation = 20f;               // Maximum Rotation Amount
        [SerializeField] private float m_MinYRotation = -20f;              // Minimum Rotation Amount

        /// <summary>
        /// At 60 fps, 0.2 × (1 − e^(−20/60)) ≈ 0.057 of the gap is closed each frame.
        /// </summary>
        private const float k_ExpDampCoef = -20f;                          // Used to adjust damping value in framerate independent way.
        
        
        private void Update ()
        {
            // Create a new vector to store the eyecamera rotation
            Vector3 cameraRotation;        
            // Only yaw is kept, and the scene's pitch and roll are cleared.
			cameraRotation = transform.rotation.eulerAngles;
           

            // Set the vectors x and z axis to zero.
            cameraRotation.x = 0f;
            cameraRotation.z = 0f;

            // Get the rotation on the Y axis. Modulo 360 to be between 0->360
            cameraRotation.y = InputTracking.GetLocalRotation (VRNode.Head).eulerAngles.y;
            // Yaw is moved into [180, 540), so yaw 350 stays 350 (-10°) and 10 becomes 370 (+10°).
            // The clamp then limits it to 340–380, so 90 becomes 450 and clamps to 380, and 200
            // (-160°) clamps to 340. Limits must stay within ±180.
            if (cameraRotation.y < 180f)
                cameraRotation.y += 360f;
            
            // Clamp the rotation of the object between these values. This adds 360 to both values to acount for the modulo clamping above.
            cameraRotation.y = Mathf.Clamp (cameraRotation.y, 360f + m_MinYRotation, 360f + m_MaxYRotation);

            // Lerp the scene rotation to the desired rotation with a very small damping in the Y axis.
            transform.rotation = Quaternion.Lerp (transform.rotation, Quaternion.Euler (cameraRotation), m_Damping * (1f - Mathf.Exp (k_ExpDampCoef * Time.deltaTime)));
        }
    }
}
