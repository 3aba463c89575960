/*
 * Plays an AnimationClip by sampling it directly onto this GameObject each frame; Instance must be
 * called first to set the clip and make sure an Animator component exists.
 */
using System.Collections;
using UnityEngine;

namespace game
{
    public class SimpleAnimator : MonoBehaviour
    {
        private AnimationClip Clip;
        private Coroutine PlayCoroutine;

        public void Instance(AnimationClip _clip)
        {
            Clip = _clip;
            if (gameObject.GetComponent<Animator>() == null)
                gameObject.AddComponent<Animator>();
        }

        public void SetAnimationProgress(float progress)
        {
            Clip.SampleAnimation(gameObject, progress);
        }

        public void PlayOnce(float speed = 1)
        {
            if (PlayCoroutine != null)
                StopCoroutine(PlayCoroutine);
            // Restarting stops a running playback first, so only one runs at a time.
            PlayCoroutine = StartCoroutine(Play(speed));
        }

        private IEnumerator Play(float speed)
        {
            float progress = 0;
            while (progress < Clip.length)
            {
                SetAnimationProgress(progress);
                yield return null;
                // Progress is in clip seconds scaled by speed: a 1-second clip at speed 2 ends in
                // about half a second, and the last pose is sampled exactly at the clip's length.
                progress += Time.deltaTime * speed;
            }
            SetAnimationProgress(Clip.length);
        }
    }
}
