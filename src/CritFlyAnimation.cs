/*
 * Animates a UI element flying between two anchored positions. It pops in to 1.4× scale, waits
 * startDelay, settles to 1×, then travels a quadratic Bezier arc while scaling and fading. At the
 * end it invokes OnArrived and destroys its own GameObject. Play relies on Awake having cached the
 * RectTransform. Set startDelay and OnArrived before Play, since the coroutine reads them
 * mid-flight.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CritFlyAnimation : MonoBehaviour
{
    [SerializeField] public float duration = 0.8f;
    [SerializeField] public float scaleAtMidway = 1.8f;
    [SerializeField] public float curveHeight = 80f; // насколько высоко выгибается дуга

    [SerializeField] public AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0, 1f, 1, 1f);

    [SerializeField] public AnimationCurve fadeCurve = new AnimationCurve(
        new Keyframe(0f, 1f),
        new Keyframe(0.7f, 1f),
        new Keyframe(1f, 0f)
    );

    private Text text;
    private RectTransform rt;
    public System.Action OnArrived;
    
    public float startDelay = 0f;

    private void Awake()
    {
        // Text is optional: without it the flight still moves and scales but nothing fades.
        text = GetComponent<Text>();
        rt = GetComponent<RectTransform>();
    }

    public void Play(Vector2 fromPos, Vector2 toPos)
    {
        rt.anchoredPosition = fromPos;
        StartCoroutine(FlyRoutine(fromPos, toPos));
    }

    IEnumerator FlyRoutine(Vector2 from, Vector2 to)
    {
        rt.anchoredPosition = from;
        rt.localScale = Vector3.zero;

        float popDuration = 0.15f; // быстрее выпрыгивает
        float t = 0f;
        while (t < popDuration)
        {
            rt.localScale = Vector3.one * Mathf.SmoothStep(0f, 1.4f, t / popDuration);
            yield return null;
            // Time advances after the yield, so the first frame shows scale 0.
            t += Time.deltaTime;
        }
        rt.localScale = Vector3.one * 1.4f;

        if (startDelay > 0f)
            yield return new WaitForSeconds(startDelay);

        // возвращается к старту полета
        float shrinkDuration = 0.1f;
        t = 0f;
        while (t < shrinkDuration)
        {
            rt.localScale = Vector3.one * Mathf.Lerp(1.4f, 1f, t / shrinkDuration);
            yield return null;
            t += Time.deltaTime;
        }
        rt.localScale = Vector3.one;

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float pct = Mathf.Clamp01(elapsed / duration);

            // This is the Bezier control point, not the peak. At pct 0.5 the arc rises only half
            // of curveHeight, 40 for the default 80.
            Vector2 midPoint = (from + to) * 0.5f + Vector2.up * curveHeight;
            rt.anchoredPosition = BezierQuadratic(from, midPoint, to, pct);

            // 4·pct·(1−pct) is 0 at both ends and 1 halfway, so the default reaches 1.8× at the
            // midpoint.
            float scaleMult = 1f + (scaleAtMidway - 1f) * 4f * pct * (1f - pct);
            rt.localScale = Vector3.one * scaleMult;

            // Alpha ramps in over the first 10% and fades over the last 20%; pct 0.9 gives 0.5.
            float alpha = pct < 0.1f ? pct / 0.1f :
                          pct > 0.8f ? (1f - pct) / 0.2f : 1f;
            if (text != null)
            {
                Color c = text.color;
                text.color = new Color(c.r, c.g, c.b, alpha);
            }

            yield return null;
        }

        rt.anchoredPosition = to;
        rt.localScale = Vector3.one;

        // The callback runs before Destroy, while the object still sits at the target.
        OnArrived?.Invoke();
        
        Destroy(gameObject);
    }

    static Vector2 BezierQuadratic(Vector2 p0, Vector2 p1, Vector2 p2, float t)
    {
        float inv = 1f - t;
        return inv * inv * p0 + 2f * inv * t * p1 + t * t * p2;
    }
}
