/*
 * Shows timer progress on a two-stage gauge. Values 0-1 fill it with first-stage colours, values
 * above 1 refill it with second-stage colours, and at 2 or more it hides itself. The arrow turns
 * from no rotation to the rotation it had in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Interactable
{
    public class RotationTimeBar : MonoBehaviour, IObjectComponent
    {
        [SerializeField] private Color FirstStageBgColor = Color.gray;
        [SerializeField] private Color FirstStageLineColor = Color.yellow;
        [SerializeField] private Color SecondStageBgColor = Color.green;
        [SerializeField] private Color SecondStageLineColor = Color.red;
        [SerializeField] private Color SecondStageOtlineColor = Color.red;

        /// <summary>
        /// Takes effect at the next SetRotation above 1.
        /// </summary>
        public void SetSecondStageLineColor(Color color)
        {
            SecondStageLineColor = color;
        }

        private Image FirstLine;
        private Image SecondLine;
        private Image Otline;
        private RectTransform RotationArrow;
        private Quaternion maxRotation;

        public void OnStartObject()
        {
        }


        /// <summary>
        /// Requires children FirstLine, SecondLine, Otline, and RotationPoint with at least one
        /// child.
        /// </summary>
        public void Awake()
        {
            FirstLine = transform.Find("FirstLine").GetComponent<Image>();
            SecondLine = transform.Find("SecondLine").GetComponent<Image>();
            Otline = transform.Find("Otline").GetComponent<Image>();
            RotationArrow = transform.Find("RotationPoint").GetChild(0).GetComponent<RectTransform>();
            maxRotation = RotationArrow.localRotation;
        }


        public void SetRotation(float t)
        {
            if (!(FirstLine && SecondLine)) return;


            FirstLine.color = t <= 1 ? FirstStageBgColor : SecondStageBgColor;
            SecondLine.color = t <= 1 ? FirstStageLineColor : SecondStageLineColor;
            Otline.color = t <= 1 ? Color.white : SecondStageOtlineColor;
            SetFillAmmount(t <= 1 ? t : t - 1);
            // ProcessTimer sends values up to 3, so the gauge stays hidden during cool-down and
            // after a stop.
            gameObject.SetActive(t < 2);
        }

        private void SetFillAmmount(float t)
        {
            var lineFillMinScale = 0.18f;
            var lineFillMaxScale = 0.82f;
            
            // Fill is kept between 0.18 and 0.82; t 0.5 gives 0.5 and turns the arrow halfway.
            SecondLine.fillAmount = Mathf.Lerp(lineFillMinScale, lineFillMaxScale, t);
            RotationArrow.localRotation = Quaternion.Lerp(Quaternion.identity, maxRotation, t);
        }
    }
}
