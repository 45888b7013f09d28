/*
 * After a random pause, moves the object back and forth forever between its local position and
 * that position plus _offset.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class CloudMove : MonoBehaviour {

    [SerializeField] Vector3 _offset;
    [SerializeField] Vector2 _durationOffset;
    [SerializeField] Vector2 _pauseOffset;
    [SerializeField] Ease _ease;

    IEnumerator Start() {
        // Each Vector2 holds a min and max; for example, (2,4) gives one-way trips lasting 2 to 4
        // seconds.
        float dur = Random.Range(_durationOffset.x, _durationOffset.y);
        float del = Random.Range(_pauseOffset.x, _pauseOffset.y);

        yield return new WaitForSeconds(del);

        transform.DOLocalMove(transform.localPosition +  _offset, dur).SetEase(_ease).SetLoops(-1, LoopType.Yoyo);
    }
}
