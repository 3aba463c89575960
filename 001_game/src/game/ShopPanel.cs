/*
 * Runs the upgrade shop panel, which pauses scaled time while it is enabled and finds its money
 * text under the top or left panel. Start initialises every upgrade image and closes the panel
 * when there is no upgrade money or SetActive was not called first. A purchase goes through
 * OpenShoppingPanel, which stores the item and enables Yes only if the player can afford it, and
 * then OnYesButtonPress, which takes the price, upgrades the item, raises the bought event and
 * refreshes the money text. On disable it reverts the images, stores UpgradeCount for the current
 * setting, saves, reactivates level objects and workers, resumes time and hides the shop object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace game
{
    public class ShopPanel : Panel
    {
        [SerializeField] private Panel ShoppingPanel;
        [SerializeField] private Button ShoppingYesButton;
        [SerializeField] private Text ShoppingMoneyText;
        private Text MoneyText;
        [SerializeField] private Text Bubble;
        [SerializeField] private Color noMoneyColor;
        [SerializeField] private Color haveMoneyColor;
        private ImageUpgrade ShoppingImage;
        private GameObject Shop;
        private int UpgradeCount = 0;
        private bool isActive = false;

        private void OnEnable()
        {
            // Pauses scaled time while the shop is open; OnDisable sets it back to 1.
            Time.timeScale = 0;
            GameObject[] shops = GameObject.FindGameObjectsWithTag("Shop");
            if (shops.Length != 0)
            {
                // Only the first object tagged Shop is kept, and it is hidden in OnDisable.
                Shop = shops[0];
            }
            // The money text is looked up under TopPanel or LeftPanel depending on
            // GameController.isBigUi.
            Transform panel = transform.Find(GameController.isBigUi ? "TopPanel" : "LeftPanel");
            panel.gameObject.SetActive(true);
            MoneyText = panel.transform.Find("MoneyText").GetComponent<Text>();
        }

        internal void AddUpgradeCount(int count = 1)
        {
            UpgradeCount += count;
        }

        private IEnumerator Start()
        {
            UpdateMoneyText();
            ShoppingYesButton.onClick.AddListener(OnYesButtonPress);
            // Starts from any one ImageUpgrade and initialises every ImageUpgrade under its
            // parent, inactive ones included.
            foreach (var imageUpgrade in FindObjectOfType<ImageUpgrade>().transform.parent.gameObject.GetComponentsInChildren<ImageUpgrade>(true))
            {
                imageUpgrade.Initialise();
            }
            // Closes at start when there is no money to spend or SetActive was not called before
            // Start ran.
            if (ProfileManager.GetProperty("UpgradeMoney") <= 0)
            {
                Close();
            }
            if (!isActive)
            {
                Close();
            }
            // Uses a realtime wait, since scaled waits do not advance while timeScale is 0.
            yield return new WaitForSecondsRealtime(0.1f);
            HideBubble();
        }

        public void UpdateMoneyText()
        {
            MoneyText.text = ProfileManager.GetProperty("UpgradeMoney").ToString();
        }

        internal void SetActive()
        {
            isActive = true;
        }

        private void OnDisable()
        {
            foreach (UpgradableImage upgradableImage in FindObjectsOfType<UpgradableImage>())
            {
                upgradableImage.MoveRevert();
            }
            Debug.Log(string.Format("UpgradeCount {0}", UpgradeCount));
            // The count accumulated through AddUpgradeCount is stored per setting, under
            // UpgradsOnSetting_ followed by the setting index.
            ProfileManager.SetProperty(string.Format("UpgradsOnSetting_{0}", GameController.CurrentSettingIndex), UpgradeCount);
            ProfileManager.SaveProfile();
            LevelController.Instance.ActivateAllObjects();
            Worker.ShowAllWorkers();
            Time.timeScale = 1;
            if (Shop != null)
            {
                Shop.SetActive(false);
            }
        }

        internal void HideBubble()
        {
            // Hides the bubble by moving its parent to (0, 0, -100) rather than deactivating it.
            Bubble.transform.parent.position = Vector3.back * 100;
        }

        internal void ShowBubble(ImageUpgrade imageUpgrade)
        {
            Bubble.transform.parent.position = MoveIntoScreen(imageUpgrade.transform.position);
            Bubble.text = imageUpgrade.Price.ToString();
        }

        private Vector3 MoveIntoScreen(Vector3 position)
        {
            // Clamps x to between -5.4 and 5.4, y to between -3.1 and 3.1, and z to 0, so (7, -4,
            // 2) becomes (5.4, -3.1, 0).
            Vector3 border = new Vector3(5.4f, 3.1f);
            return Vector3.Max(Vector3.Min(position, border), -border);
        }

        public void OpenShoppingPanel(ImageUpgrade imageUpgrade)
        {
            ShoppingImage = imageUpgrade;
            ShoppingPanel.Open();
            // Yes is enabled only when the money covers the price; OnYesButtonPress does not check
            // again.
            ShoppingYesButton.interactable = ProfileManager.GetProperty("UpgradeMoney") >= ShoppingImage.Price;
            ShoppingMoneyText.text = TextReplaceController.GetTextWithParameter<int>(imageUpgrade.GetName(), imageUpgrade.Price);
            ShoppingMoneyText.color = ShoppingYesButton.interactable ? haveMoneyColor : noMoneyColor;
        }

        private void OnYesButtonPress()
        {
            ShoppingPanel.Close();
            ProfileManager.SetProperty("UpgradeMoney",
                ProfileManager.GetProperty("UpgradeMoney") - ShoppingImage.Price);
            ShoppingImage.Upgrade();
            drateNex.GhController.EventHandler.OnShopItemBought(ShoppingImage.GetName());
            UpdateMoneyText();
        }
    }
}
