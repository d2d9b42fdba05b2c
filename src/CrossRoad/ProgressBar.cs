/*
 * Eases a bar's horizontal scale toward the clamped fill value, and relabels the two level numbers
 * when GameManager announces a level transition.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CrossRoad {
    public class ProgressBar : MonoBehaviour
    {
        public Image bar;
        public Image fillBar;
        public Image fill2;
        private float fillTarget;
        public Text lvl1, lvl2;

        public void SetFill(float fill)
        {
            fillTarget = Mathf.Clamp01(fill);
        }

        private void OnDestroy()
        {
            GameManager.OnNextLevelTransition -= GameManager_OnNextLevelTransition;
        }

        private void Awake()
        {
            GameManager.OnNextLevelTransition += GameManager_OnNextLevelTransition;
        }

        private void GameManager_OnNextLevelTransition(int lvl)
        {
            // The integer addition happens before the string append, so lvl 0 shows "1" and "2".
            lvl1.text = lvl + 1 + string.Empty;
            lvl2.text = lvl + 2 + string.Empty;
        }

        private void Update()
        {
            // The rate is 3 per second normally and 15 when the target is exactly 1, so completion
            // snaps in quickly.
            fillBar.transform.localScale  = new Vector3(Mathf.Lerp(fillBar.transform.localScale.x, fillTarget, (fillTarget == 1 ? 15 : 3) * Time.deltaTime),
                fillBar.transform.localScale.y, fillBar.transform.localScale.z);

            // fill2 shows once the bar is within 0.05 of full, so from a scale of 0.95 up.
            fill2.gameObject.SetActive(Mathf.Abs(fillBar.transform.localScale.x - 1) < 0.05f);
        }
    }
}
