// Stand-in for Unity's VR settings and head tracking (UnityEngine.VR). The head's rotation is set by the host,
// as the headset's sensors would.
namespace UnityEngine.VR
{
	public enum VRNode { Head }

	public static class VRSettings
	{
		public static float renderScale { get; set; } = 1f;
	}

	public static class InputTracking
	{
		static Quaternion head = Quaternion.identity;
		public static Quaternion GetLocalRotation(VRNode node) { return head; }
		public static void SetLocalRotation(VRNode node, Quaternion rotation) { head = rotation; }
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>Loads a scene registered by the host (Engine.RegisterScene) at the end of the frame.</summary>
	public static class SceneManager
	{
		public static void LoadScene(int sceneBuildIndex) { Engine.RequestScene(sceneBuildIndex); }
	}
}
