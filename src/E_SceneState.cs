public enum E_SceneState
{
	Default,
	FullScreen,
	Back
}
