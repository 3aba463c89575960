/*
 * Lets the player browse wallpapers that Awake loads from the 1440X1080 folder under
 * StreamingAssets/Wallpapers, and save the current one. Saving copies the shown 4:3 file and the
 * file with the same name in the 1920X1080 folder into GameController.ImagesSavePath. The
 * sprite-to-file-name map is what links a shown sprite back to both files. Browsing moves one step
 * at a time without wrapping, and a saved message blinks on after each save.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace game
{
    public class WallpapersPanelCE : MonoBehaviour
    {
        /// <summary>
        /// Maps each loaded sprite to its file name, which is used to find both size variants when
        /// saving.
        /// </summary>
        private readonly Dictionary<Sprite, string> _spriteToFileNameDict = new Dictionary<Sprite, string>();
        private readonly List<Sprite> _sprites4X3 = new List<Sprite>();
        public Image CurrentWallpaperImage;
        public Text CurrentWallpaperText;
        public Text SaveText;

        private string _resourcePath;
        private const string Folder4X3 = "1440X1080";
        private const string Folder16X9 = "1920X1080";

        private int _currentWallpaperIndex = 0;

        public void NextWallpaper()
        {
            // Browsing stops at either end without wrapping.
            if (_currentWallpaperIndex + 1 >= _sprites4X3.Count)
            {
                return;
            }

            _currentWallpaperIndex += 1;
            CurrentWallpaperImage.sprite = _sprites4X3[_currentWallpaperIndex];
            SetCurrentWallpaperText();
        }

        public void PreviousWallpaper()
        {
            if (_currentWallpaperIndex <= 0)
            {
                return;
            }

            _currentWallpaperIndex -= 1;
            CurrentWallpaperImage.sprite = _sprites4X3[_currentWallpaperIndex];
            SetCurrentWallpaperText();
        }

        public void SaveCurrentWallpaper()
        {
            if (_currentWallpaperIndex >= _sprites4X3.Count)
            {
                Debug.LogError("WallpapersPanelCE - sprite index is out of range.");
                return;
            }

            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(GameController.ImagesSavePath);

            string currentSpriteFileName = _spriteToFileNameDict[_sprites4X3[_currentWallpaperIndex]];
            string picture4X3Path = Path.Combine(_resourcePath, Folder4X3, currentSpriteFileName);
            string picture16X9Path = Path.Combine(_resourcePath, Folder16X9, currentSpriteFileName);

            // Saved names join the product name, the base name and an aspect suffix: "sea.jpg"
            // gives "<product> sea 4x3.png" and "<product> sea 16x9.png".
            string savedPicture4X3FileName = Application.productName + " " + Path.GetFileNameWithoutExtension(picture4X3Path) + " 4x3.png";
            string savedPicture16X9FileName = Application.productName + " " + Path.GetFileNameWithoutExtension(picture16X9Path) + " 16x9.png";

            string savedPicture4X3Path = Path.Combine(GameController.ImagesSavePath, savedPicture4X3FileName);
            string savedPicture16X9Path = Path.Combine(GameController.ImagesSavePath, savedPicture16X9FileName);

            // An existing saved file is never overwritten, and a missing source size is skipped;
            // the save message is shown either way.
            if (!File.Exists(savedPicture4X3Path) && File.Exists(picture4X3Path))
            {
                File.Copy(picture4X3Path, savedPicture4X3Path);
            }

            if (!File.Exists(savedPicture16X9Path) && File.Exists(picture16X9Path))
            {
                File.Copy(picture16X9Path, savedPicture16X9Path);
            }

            ShowSaveText();
        }

        private void ShowSaveText()
        {
            // Stopping first restarts the blink when saving again while the text is still shown.
            SaveText.StopAllCoroutines();
            SaveText.StartCoroutine(AnimateSaveText());
        }

        private System.Collections.IEnumerator AnimateSaveText()
        {
            // The brief hide makes a repeated save visible; the text then stays for 4 seconds of
            // scaled time.
            SaveText.enabled = false;
            yield return new WaitForSeconds(0.1f);
            SaveText.enabled = true;
            yield return new WaitForSeconds(4);
            SaveText.enabled = false;
        }

        private void SetCurrentWallpaperText()
        {
            // The counter is one-based, so index 2 of 10 shows "3/10".
            CurrentWallpaperText.text = string.Format("{0}/{1}",
                _currentWallpaperIndex + 1, _sprites4X3.Count);
        }

        private void Awake()
        {
            _resourcePath = Application.streamingAssetsPath + "/Wallpapers/";
            LoadSprites();
            // Needs at least one sprite to have loaded.
            CurrentWallpaperImage.sprite = _sprites4X3[_currentWallpaperIndex];
            SetCurrentWallpaperText();
            // The message text is set once here; AnimateSaveText only switches it on and off.
            SaveText.text = TextReplaceController.GetTextWithParameter("file_saved_to_folder", GameController.ImagesSavePath);
        }

        private void LoadSprites()
        {
            string path4X3 = _resourcePath + "/" + Folder4X3 + "/";
            try
            {
                string[] files4X3 = Directory.GetFiles(path4X3);

                foreach (string file in files4X3)
                {
                    // Skips Unity .meta files; a name such as x.png.meta matches here before the
                    // image check.
                    if (file.Contains(".meta"))
                    {
                        continue;
                    }

                    // This is a substring match, so any path containing .jpg or .png is loaded; a
                    // sprite that comes back null is skipped.
                    if (file.Contains(".jpg") || file.Contains(".png"))
                    {
                        Sprite sprite4X3 = CommonIncludes.LoadNewSprite(file);
                        if (sprite4X3 != null)
                        {
                            _spriteToFileNameDict[sprite4X3] = Path.GetFileName(file);
                            _sprites4X3.Add(sprite4X3);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Errors such as a missing folder are logged, and the list keeps whatever loaded
                // before the error.
                Debug.LogError("Error " + e.Message + " while loading wallpaper sprites.");
            }
        }
    }
}
