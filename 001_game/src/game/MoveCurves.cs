/*
 * Provides static coroutines that move a Transform to a target, along an arc or a straight line; a
 * caller runs them with StartCoroutine, and each snaps to the exact end position when done.
 */
using System.Collections;
using UnityEngine;

namespace game
{
  public class MoveCurves : MonoBehaviour
  {
    public static IEnumerator Parabola(
      Transform target,
      Vector3 endPosition,
      float time,
      bool isZTimeWize = true)
    {
      Vector3 Horizontal = endPosition - target.position;
      Vector3 Vertical = new Vector3(0.0f, 0.8120834f, -0.5835414f);
      // The arc's lift is a fixed direction scaled by the travel distance, so longer moves arc
      // higher.
      Vertical *= Horizontal.magnitude;
      Vector3 startPosition = target.position;
      float fullTime = time;
      float t = 0.0f;
      float a;
      for (; t < 1f; t += Time.deltaTime / fullTime)
      {
        // a equals t(1 - t): zero at both ends and 0.25 at t = 0.5, the top of the arc.
        a = (float) (-((double) t - 0.5) * ((double) t - 0.5)) + 0.25f;
        target.position = startPosition + Horizontal * t + Vertical * a;
        yield return null;
      }
      target.position = startPosition + Horizontal;
    }

    public static IEnumerator Line(Transform target, Vector3 endPosition, float speed)
    {
      Vector3 Horizontal = endPosition - target.position;
      Vector3 startPosition = target.position;
      // Duration is distance over speed, e.g. 6 units at speed 3 take 2 seconds.
      float fullTime = Horizontal.magnitude / speed;
      float t = 0.0f;
      while (t < 1f)
      {
        t += Time.deltaTime / fullTime;
        target.position = startPosition + Horizontal * t;
        yield return null;
      }
      target.position = startPosition + Horizontal;
    }
  }
}
