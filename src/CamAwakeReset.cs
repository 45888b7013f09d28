/*
 * Resets the attached camera's rotation to identity on Awake.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CamAwakeReset : MonoBehaviour {

    void Awake() {
        Camera myCam = GetComponent<Camera>();
        myCam.transform.rotation = Quaternion.identity;
    }
}
