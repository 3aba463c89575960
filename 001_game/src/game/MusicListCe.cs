/*
 * Lists bonus music tracks, each with a play toggle and a save button. The toggles share a
 * ToggleGroup and drive a private AudioSource through their listeners. Update chains tracks by
 * flipping toggles, so every playback change passes through those listeners. Scene music pauses
 * while a track plays and resumes when the list is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;




namespace game
{
	public class MusicListCe : MonoBehaviour {
		
		public List<MusicTrackItem> MusicTracks;
		public GameObject MusicTrackPrefab;
		public Text SaveText;
		
		private readonly Dictionary<Toggle,AudioClip> _playTogglesToTrackDict = new Dictionary<Toggle, AudioClip>();
		private AudioSource _audioSource;
		private bool _isAudioUnpaused;
		private string _musicSourceDirectory;

		public void UploadTrack(MusicTrackItem track)
		{
			Directory.CreateDirectory(GameController.AudioSavePath);
			
			var filesourcePath = Path.Combine(_musicSourceDirectory, track.Filename + ".mp3");
        
			// For example, product "Game" and Filename "theme" give "Game theme.mp3". An existing
			// copy is never overwritten, and the confirmation appears either way.
			var fileDestPath = Path.Combine(GameController.AudioSavePath,Application.productName+" "+Path.GetFileName(filesourcePath));

			if (!File.Exists(fileDestPath) && File.Exists(filesourcePath))
			    File.Copy(filesourcePath, fileDestPath);
			
			ShowSaveText(); // Показываем текст об успешном сохранении
		}
		
		void ShowSaveText()
		{
			// The animation runs on the text's own component, so stopping its coroutines restarts
			// the animation when saves come quickly.
			SaveText.StopAllCoroutines();
			SaveText.StartCoroutine(AnimateSaveText());
		}
		IEnumerator AnimateSaveText()
		{
			// Hiding the text briefly makes a repeated save visibly blink before the four-second
			// display.
			SaveText.enabled = false;
			yield return new WaitForSeconds(0.1f);
			SaveText.enabled = true;
			yield return new WaitForSeconds(4);
			SaveText.enabled = false;
		}


		void Awake ()
		{
			_musicSourceDirectory = Path.Combine(Application.streamingAssetsPath, "Music");
			
			_audioSource = gameObject.AddComponent<AudioSource>();
			_audioSource.playOnAwake = false;
        
			GenerateMusicList();
			
			SaveText.text = TextReplaceController.GetTextWithParameter<string>
				("file_saved_to_folder", GameController.AudioSavePath);
		}
		
		void GenerateMusicList()
		{
			var toggleGroup = gameObject.AddComponent<ToggleGroup>();
			// Allowing switch-off lets every toggle be off, which means nothing plays.
			toggleGroup.allowSwitchOff = true;
        
			MusicTracks.ForEach(track =>
			{
				var trackGO = Instantiate(MusicTrackPrefab, transform);
				trackGO.GetComponentInChildren<Text>().text = track.Filename;
			
				var playToggle = trackGO.GetComponentInChildren<Toggle>();
                
				_playTogglesToTrackDict[playToggle] = track.MusicTrack;
				playToggle.onValueChanged.AddListener(
					(isOn =>
					{
						if (isOn)
							OnPlayTogglePressed(playToggle);
						else
							OnPauseTogglePressed(playToggle);
					}));
				playToggle.group = toggleGroup;
			
				var uploadButton = trackGO.GetComponentInChildren<Button>();
				uploadButton.onClick.AddListener(()=>UploadTrack(track));
			});
		}

		void OnPlayTogglePressed(Toggle toggle)
		{
			CSoundManager.PauseSceneMusic(); // Останавливаем музыку на задний фон
			_audioSource.clip = _playTogglesToTrackDict[toggle];
			_audioSource.Play();
			_isAudioUnpaused = true;
		}
		
		void OnPauseTogglePressed(Toggle toggle)
		{
			var pausedTrack = _playTogglesToTrackDict[toggle];
			// Only the toggle whose track is loaded stops playback, so turning off any other
			// toggle leaves the current track playing.
			if (_audioSource.clip == pausedTrack)
			{
				_audioSource.Stop();
				_isAudioUnpaused = false;
			}
		}

		void OnEnable()
		{
			_audioSource.volume = CSoundManager.musicVolume;
		}
		
		void OnDisable()
		{
			// Turning every toggle off runs their listeners, which stops any playing track before
			// scene music resumes.
			foreach (var key in _playTogglesToTrackDict.Keys)
			{
				key.isOn = false;
			}
			
			CSoundManager.ContinueSceneMusic(); // Активируем музыку на фоне
		}

		void OnDestroy()
		{
			CSoundManager.StartSceneMusic();
		}

	#region Play music one by one
		
		void Update()
		{
			// The flag tells a track that ended on its own apart from one stopped through its
			// toggle.
			if (!_audioSource.isPlaying && _isAudioUnpaused)
			{
				PlayNextTrack();
			}
		}

		void PlayNextTrack()
		{
			var currentTrack = _audioSource.clip;
			var currentToggle = _playTogglesToTrackDict.FirstOrDefault(x => x.Value == currentTrack);
			// Switching the finished track's toggle off clears the flag through
			// OnPauseTogglePressed before the next toggle starts playback.
			currentToggle.Key.isOn = false;
			// FindIndex gives -1 for an unknown clip, which yields 0. Past the last track it
			// wraps: with 3 tracks, index 2 gives 3, which is reset to 0.
			var nextTrackPos = MusicTracks.FindIndex(trackItem => trackItem.MusicTrack == currentTrack) + 1;
			nextTrackPos = nextTrackPos >= MusicTracks.Count ? 0 : nextTrackPos;
			var nextTrack = MusicTracks[nextTrackPos].MusicTrack;
			var nextToggle = _playTogglesToTrackDict.FirstOrDefault(x => x.Value == nextTrack);
			nextToggle.Key.isOn = true;
		}
		
	#endregion
	}
}
