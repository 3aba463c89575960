/*
 * Moves this transform toward a target along a parabola or a straight line at Speed, by starting a
 * coroutine.
 */
using UnityEngine;
using game;

public class TransformMoover : MonoBehaviour
{
    /// <summary>
    /// Скорость полета сердечка
    /// </summary>
    public float Speed = 5;

    public void JumpTo(Transform target)
    {
        // The target position is read once at call time, so later target movement is not followed.
        StartCoroutine(MoveCurves.Parabola(transform, target.position, Speed, true));
    }

    public void MoveTo(Transform target)
    {
        StartCoroutine(MoveCurves.Line(transform, target.position, Speed));
    }
}
