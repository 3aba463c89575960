/*
 * Plays a serialized clip through an AudioSource it adds itself, either on each enable when
 * IsPlayOnEnabled is set or when Play is called. Without a clip, the component removes itself in
 * Awake.
 */
using UnityEngine;

namespace game
{
	public class ClipPlayer : MonoBehaviour
	{
		[SerializeField]
		AudioClip Clip;
		[SerializeField]
		bool IsPlayOnEnabled = true;
		AudioSource _audioSource;

		void Awake()
		{
			if (Clip == null)
			{
				Destroy(this);
				return;
			}

			_audioSource = this.gameObject.AddComponent<AudioSource>();
		}

		void OnEnable()
		{
			if (IsPlayOnEnabled)
			{
				Play();
			}
		}

		public void Play()
		{
		    CSoundManager.StartSound(this, _audioSource, Clip);
		}
	}
}
