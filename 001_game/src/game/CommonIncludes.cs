/*
 * Shared helpers: loading a sprite from an image file, coroutines that animate a value over time
 * by calling a callback each frame, and small 2D angle and direction maths. Award copies an
 * AwardItem and decides whether a change in progress reaches its target.
 */
using System;
using System.Collections;
using UnityEngine;
using System.IO;

namespace game
{
    public class CommonIncludes
    {
        public static Vector3 NanVector3 = new Vector3(float.NaN, float.NaN, float.NaN);

        /// <summary>
        /// Cotangent of 35.7 degrees, computed once.
        /// </summary>
        public static readonly float PlaneAngle = 1 / Mathf.Tan(Mathf.Deg2Rad * 35.7f);

        public static Sprite LoadNewSprite(string FilePath, Sprite defaultValue = null, float PixelsPerUnit = 100.0f, bool isMinimazed = false)
        {
            // Load an image from disk to a Texture2D, assign this texture to a new sprite and return its reference

            if (!File.Exists(FilePath))
            {
                return defaultValue;
            }

            // DXT1 is tried first; if LoadImage fails, the ARGB32 attempt follows, and when both
            // fail the default is returned.
            var SpriteTexture = LoadTexture(FilePath, TextureFormat.DXT1, isMinimazed);

            if (SpriteTexture == null)
            {
                SpriteTexture = LoadTexture(FilePath, TextureFormat.ARGB32, isMinimazed);

                if (SpriteTexture == null)
                {
                    return defaultValue;
                }
            }

            Sprite NewSprite = null;

            if (SpriteTexture != null)
            {
                // The pivot is the bottom-left corner, and the rect covers the whole texture.
                NewSprite = Sprite.Create(SpriteTexture, new Rect(0, 0, SpriteTexture.width, SpriteTexture.height), new Vector2(0, 0), PixelsPerUnit);
            }

            return NewSprite;
        }

        private static Texture2D LoadTexture(string filePath, TextureFormat format, bool isMinimazed)
        {
            var fileData = File.ReadAllBytes(filePath);
            // The 4x4 size is replaced by the image's own size when LoadImage succeeds; the flag
            // is passed as the mip-chain argument.
            var texture = new Texture2D(4, 4, format, isMinimazed);

            return texture.LoadImage(fileData) ? texture : null;
        }

        /// <summary>
        /// Steps t by unscaled frame time over forTime, so it keeps running while the time scale is
        /// zero; the first call gets startValue and the last gets exactly endValue. With forTime 0
        /// the step is infinite or NaN, so it finishes after one frame.
        /// </summary>
        public static IEnumerator UniversalTimeLerp(float startValue, float endValue, float forTime, changeParametr func)
        {
            var t = 0f;
            while (t < 1f)
            {
                func(Mathf.Lerp(startValue, endValue, t));
                yield return null;
                t += (Time.unscaledDeltaTime / forTime);
            }
            func(endValue);
        }

        public static IEnumerator DoAfterSeconds(float waitSecond, Action proc)
        {
            // A wait of half of float.MaxValue or more means never: the coroutine ends without
            // calling proc. Shorter waits use scaled time, so they do not elapse while the time
            // scale is zero.
            if (waitSecond >= float.MaxValue / 2)
            {
                yield break;
            }

            yield return new WaitForSeconds(waitSecond);
            proc();
        }

        public delegate void changeParametr(float value);
        public delegate void changeVector(Vector3 value);
        const float kEpsilonNormalSqrt = 1e-15F;
        private static float Dot(Vector2 lhs, Vector2 rhs)
        {
            return lhs.x * rhs.x + lhs.y * rhs.y;
        }
        private static float Angle(Vector2 from, Vector2 to)
        {
            float denominator = Mathf.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            // Vectors of near-zero length give 0 instead of dividing by zero; the clamp keeps Acos
            // within its domain when rounding passes ±1.
            if (denominator < kEpsilonNormalSqrt)
                return 0F;

            float dot = Mathf.Clamp(Dot(from, to) / denominator, -1F, 1F);
            return Mathf.Acos(dot) * Mathf.Rad2Deg;
        }
        private static float SignedAngle(Vector2 from, Vector2 to)
        {
            float unsigned_angle = Angle(from, to);

            // The sign of the 2D cross product gives the direction; Mathf.Sign returns 1 for 0, so
            // collinear vectors count as positive.
            float sign = Mathf.Sign(from.x * to.y - from.y * to.x);
            return unsigned_angle * sign;
        }

        private static Vector2 baseV = new Vector2(-Mathf.Sin(Mathf.Deg2Rad * 22.5f), 1.0f);
        private static float sqrt2 = Mathf.Sqrt(2.0f);

        public static float AngleByVector(Vector2 delta)
        {
            // Maps the signed angle from baseV onto the range 0 to 8. A delta along baseV gives 4,
            // one pointing the opposite way gives 0, and quarter turns counterclockwise and
            // clockwise give 2 and 6.
            return (180 - SignedAngle(baseV, delta)) / 360 * 8;
        }
        /// <summary>
        /// Plays start to end and back, each leg taking forTime on scaled time, then sets
        /// startValue; it repeats forever unless single_time is true. Yielding the nested
        /// enumerators makes each leg finish before the next begins.
        /// </summary>
        public static IEnumerator UniversalPingPongLerp(float startValue, float endValue, float forTime, bool single_time, changeParametr func)
        {
            do
            {
                yield return UniversalLerp(startValue, endValue, forTime, func);
                yield return UniversalLerp(endValue, startValue, forTime, func);
                func(startValue);
            } while (!single_time);
        }
        public static IEnumerator UniversalLerp(float startValue, float endValue, float forTime, changeParametr func)
        {
            var t = 0f;
            while (t < 1f)
            {
                func(Mathf.Lerp(startValue, endValue, t));
                yield return null;
                // Uses scaled frame time, unlike UniversalTimeLerp, so it halts while the time
                // scale is zero.
                t += (Time.deltaTime / forTime);
            }
            func(endValue);
        }
        public static IEnumerator UniversalLerp(Vector3 startValue, Vector3 endValue, float forTime, changeVector func)
        {
            var t = 0f;
            while (t < 1f)
            {
                func(Vector3.Lerp(startValue, endValue, t));
                yield return null;
                t += (Time.deltaTime / forTime);
            }
            func(endValue);
        }
        public static Quaternion DirectionByVector2(Vector2 vector)
        {
            // The 2D y becomes z, scaled by √2, and the rotation turns the negative x axis toward
            // that direction.
            var Direction = new Vector3(vector.x, 0, vector.y * sqrt2);
            return Quaternion.FromToRotation(Vector2.left, Direction);
        }
    }

    public struct Award
    {
        public string Key;
        public string Resource;
        public int NeedCount;
        public Sprite Image;

        /// <summary>
        /// Looked up through the text table on each read.
        /// </summary>
        public string Text => TextReplaceController.GetTextByKey(Key);

        public Award(AwardItem item)
        {
            Key = item.Key;
            Resource = item.Resource;
            NeedCount = item.NeedCount;
            Image = item.Image;
        }

        public bool IsComplete(int value)
        {
            return NeedCount <= value;
        }

        public bool IsComplited(int oldValue, int newValue)
        {
            // True only when the change crosses the target. With NeedCount 10, old 8 and new 11 it
            // is true; old 10 and new 15 is false, because the target was already reached.
            return oldValue < NeedCount && !(NeedCount > newValue);
        }
    }
}
