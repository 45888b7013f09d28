using UnityEngine;

/// <summary>
/// Flips the sprite at random at start, so repeated sprites look less alike.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class SpriteRandomFlipper : MonoBehaviour
{
	void Start()
	{
		GetComponent<SpriteRenderer>().flipX = Random.value > 0.5f;
	}
}
