/*
 * Turns on each listed GameObject that is inactive when this component awakes.
 */
using UnityEngine;

public class ImportatntGOActivator : MonoBehaviour
{
	public GameObject[] gos;

	void Awake()
	{
		foreach ( GameObject go in gos )
			if( !go.activeInHierarchy )
				go.SetActive( true );
	}
}
