/*
 * A clickable shop item for one named upgrade with a price per level. Initialise loads the saved
 * level, reports it to ShopPanel and hides the item once fully upgraded. Mouse handlers tint the
 * sprite and open the shop panel. Upgrade saves the new level, switches on the matching
 * UpgradableImage sprites and refreshes price markers through static lists that every instance
 * shares.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game { 
    public class ImageUpgrade : MonoBehaviour
    {
        [SerializeField]
        private string UpgradeName;
        [SerializeField]
        public int[] Prices = new int[] { 600 };

        /// <summary>
        /// The first OnEnable fills _upgradableImages and switches every image off; Upgrade
        /// refreshes every instance's price marker through _imageUpgrade.
        /// </summary>
        private static List<UpgradableImage> _upgradableImages = new List<UpgradableImage>();
        private static List<ImageUpgrade> _imageUpgrade = new List<ImageUpgrade>();

        private Color NormalColor = new Color(0.92f, 0.92f, 0.92f, 1f);
        private Color HighlightedColor = Color.white;
        private Color PressedColor = Color.gray;
        private SpriteRenderer basketSpriteRenderer;
        private ShopPanel ShopPanel;

        private int currentUpgradeLevel;

        /// <summary>
        /// Cost of the next level, or 0 once currentUpgradeLevel reaches Prices.Length: with Prices
        /// {600}, it is 600 at level 0 and 0 at level 1.
        /// </summary>
        public int Price {
            get {
                if (Prices.Length <= currentUpgradeLevel) return 0;
                return Prices[currentUpgradeLevel];
            }
        }

        private void OnEnable()
        {
            _imageUpgrade.Add(this);
            if (_upgradableImages.Count <= 0)
            {
                _upgradableImages.AddRange(FindObjectsOfType<UpgradableImage>());
                _upgradableImages.ForEach(u => u.OffSprite());
            }
        }

        public void Initialise()
        {
            // The collider is what lets Unity send the OnMouse events below.
            gameObject.AddComponent<PolygonCollider2D>();
            basketSpriteRenderer = GetComponentInChildren<SpriteRenderer>();
            ShopPanel = LevelController.Instance.GetComponentInChildren<ShopPanel>(true);
            currentUpgradeLevel = ProfileManager.GetProperty(UpgradeName);
            this.ShopPanel.AddUpgradeCount(currentUpgradeLevel);
            if (currentUpgradeLevel >= Prices.Length)
            {
                this.gameObject.SetActive(false);
                return;
            }
            this.ShopPanel.SetActive();
            _upgradableImages.ForEach(u => u.MoveToCamera());
            UpdatePriceImage();
            // Sets the normal tint and hides the bubble at start.
            OnMouseExit();
        }

        void OnMouseEnter()
        {
            CSoundManager.ButtonPointerEnter();
            this.ShopPanel.ShowBubble(this);
        }

        void OnMouseOver()
        {
            basketSpriteRenderer.color = Input.GetMouseButton(0) ? PressedColor : HighlightedColor;
            if (Input.GetMouseButtonUp(0)) OnClick();
        }

        void OnMouseExit()
        {
            basketSpriteRenderer.color = NormalColor;
            ShopPanel.HideBubble();
        }

        private void OnClick()
        {
            CSoundManager.ButtonClick();
            ShopPanel.OpenShoppingPanel(this);
        }

        void UpdatePriceImage()
        {
            transform.Find("Price").GetComponent<SpriteRenderer>().enabled = (ProfileManager.GetProperty("UpgradeMoney") >= Price);
        }

        public string GetName()
        {
            return UpgradeName;
        }

        public void Upgrade()
        {
            currentUpgradeLevel++;
            this.ShopPanel.AddUpgradeCount(1);
            // Reaching the last level hides the item, which triggers OnDisable and its OnSprite
            // call.
            if (currentUpgradeLevel >= Prices.Length)
            {
                this.gameObject.SetActive(false);
            }
            ProfileManager.SetProperty(UpgradeName, currentUpgradeLevel);
            ProfileManager.SaveProfile();
            _upgradableImages.ForEach(u => u.OnSprite(UpgradeName));
            _imageUpgrade.ForEach(i => i.UpdatePriceImage());
            LevelController.Instance.StartUpgrade();
        }

        /// <summary>
        /// Any one instance being destroyed empties both shared lists for all instances, so the
        /// next OnEnable refills them.
        /// </summary>
        private void OnDestroy()
        {
            _upgradableImages.Clear();
            _imageUpgrade.Clear();
        }

        private void OnDisable()
        {
           _upgradableImages.ForEach(u => u.OnSprite(UpgradeName));
        }
    }
}
