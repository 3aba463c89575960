/*
 * Editor-creatable asset grouping audio clips: a main menu clip, a list of setting sounds, button
 * click and pointer-enter sounds, and two object event clips.
 */
namespace game 
{
    using System.Collections.Generic;

    using UnityEngine;

    [CreateAssetMenu(fileName = "SoundManagerConfig", menuName = "SoundManager Config", order = 53)]
    public class SoundManagerConfig : ScriptableObject
    {
        public AudioClip MainMenu;
        public List<AudioClip> SettingSounds;
        public AudioClip ButtonClickClip;
        public AudioClip ButtonPointerEnter;
        public AudioClip StartWorkingObject;
        public AudioClip EndCookingFood;
    }
}
