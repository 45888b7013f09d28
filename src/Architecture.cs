/*
 * Fades this sprite's material in and out and, when _verticalTravel is set, slides the object
 * between its start position and that position plus _offset. Start records the starting alpha and
 * world position that every later tween returns to. If _startHidden is set, Start hides the sprite
 * and moves it up by _offset. Afterwards the sprite hides whenever the gallery shows media and
 * reappears when the scene preload completes.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(FaceTowardsCamera))]
[RequireComponent(typeof(SpriteRandomFlipper))]
public class Architecture : MonoBehaviour {
    #region Variables

    [Header("Move settings")]
    [SerializeField] bool _verticalTravel;

    SpriteRenderer _spriteRenderer;
    /// <summary>
    /// Read from the renderer's color in Start, but Show fades the shared material's color back to
    /// this value.
    /// </summary>
    float _startAlpha;
    /// <summary>
    /// World position captured in Start, so tweens aim at this point or at this point plus _offset.
    /// </summary>
    Vector3 _startPosition;

    [Header("General Settings")]
    [SerializeField] protected bool _startHidden = true;
    [SerializeField] protected Ease _ease = Ease.OutExpo;
    [SerializeField] Vector3 _offset = new Vector3(0,1,0);
    public float _duration = .75f;
    #endregion

    #region Methods
    #region Unity

    void Awake() {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        Check.Null(name, _spriteRenderer);
    }
    void OnEnable() {
        GalleryInteractiveButton.OnShowMedia += OnShowMediaHandler;
        CyradexSceneManager.OnPreloadComeplete += OnPreloadCompleteHandler;
    }
    void OnDisable() {
        GalleryInteractiveButton.OnShowMedia -= OnShowMediaHandler;
        CyradexSceneManager.OnPreloadComeplete -= OnPreloadCompleteHandler;
    }
    void Start() {
        _startAlpha = _spriteRenderer.color.a;
        _startPosition = transform.position;
        if (_startHidden) {
            // A delay of 0 is not an instant hide: the fade still runs over _duration.
            Hide(0);
            if(_verticalTravel)
                transform.position += _offset;
        }
    }
    void OnDestroy() {
        // The fades act on the shared material, so every renderer using it changes too; setting
        // the color to white at teardown puts the alpha back to 1.
        _spriteRenderer.sharedMaterial.color = Color.white;
    }
    #endregion
    #region Tweens

    void Show(float delay) {
        // With the defaults, the fade takes 0.75 seconds with OutExpo easing after the given
        // delay.
        _spriteRenderer.sharedMaterial.DOFade(_startAlpha, _duration).SetDelay(delay).SetEase(_ease);
        if(_verticalTravel) 
            transform.DOMove(_startPosition, _duration).SetDelay(delay).SetEase(_ease);
    }
    void Hide(float delay) {
        _spriteRenderer.sharedMaterial.DOFade(0, _duration).SetDelay(delay).SetEase(_ease);
        if (_verticalTravel)
            transform.DOMove(_startPosition + _offset, _duration).SetDelay(delay).SetEase(_ease);
    }
    #endregion
    #region Events

    void OnShowMediaHandler(DB_MediaData md) {
        Hide(0);
    }
    void OnPreloadCompleteHandler() {
        Show(0);
    }
    #endregion
    #endregion
}
