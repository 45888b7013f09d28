/*
 * Swaps a detail menu button's Image sprite to mirror favourite state, where index 1 shows
 * favorited and index 0 does not.
 */
using DORTENOR.Helpers;
using UnityEngine;
using UnityEngine.UI;

/*
 Special DetailMenuItem as its sprite changes with "favorited" event
 */
public class FavoriteDetailMenuItem : DetailMenuItem
{
	[SerializeField] private Sprite[] _sprites = new Sprite[2];
	private int _counter;
	
    
	protected void Awake()
	{
		base.Awake();
	 
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		CyradexSceneManager.OnMarkedAsFavorite += HandleFav;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		CyradexSceneManager.OnMarkedAsFavorite -= HandleFav;
	}

	private void HandleFav()
	{
		// Each favourite event advances _counter and wraps it by the array length, so with two
		// sprites it toggles from 0 to 1 and back.
		_image.sprite = _sprites[Helpers.mod(++_counter,_sprites.Length)];
	}
 
	public override void Show(float delay, float duration = -1)
	{
		base.Show(delay, duration);
		bool isFavorite = GameManager.Instance.sceneManager.CheckIfFavorited(GameManager.Instance.sceneManager.CurrentMediaData);
		_counter = isFavorite ? 1 : 0;
		_image.sprite = _sprites[_counter];
	}
}
