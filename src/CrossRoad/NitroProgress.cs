/*
 * Shows the player's nitro level and effects. Each frame Update reads
 * PlayerTraffic.nitroCurrencyLocal, scales it to 0..1, eases a displayed value toward it and
 * lights that share of the bar segments, shaking the container and showing a glow when full.
 * PlayerTraffic events drive the effects: near misses fly a fuel icon from the vehicle's screen
 * point and pop a banner, large nitro gains pop a cistern and fly fuel from it, and turning nitro
 * on slides the rage and mode labels across the screen. Fuel icons and banners are reused from
 * fixed lists.
 */
using GameCore;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

namespace CrossRoad {

    public class NitroProgress : MonoBehaviour {

        public List<GameObject> bars;
        public float nitroTarget;
        public float currentNitro;
        public int index;
        public Transform moreNitro, nitroContainer, glow;
        bool nitroFull;
        public List<GameObject> nitroFuel;
        public List<GameObject> nearMissesBanners;
        public Transform rage, mode;
        public RectTransform canvas;
        public Camera camera;
        Vector3 ui_position;

        void OnDestroy() {
            PlayerTraffic.OnNitroAdded -= OnNitroAdded;
            PlayerTraffic.OnNitroStateChanged -= PlayerTraffic_OnNitroStateChanged;
            PlayerTraffic.OnNearMiss -= PlayerTraffic_OnNearMiss;
        }

        void Awake() {
            PlayerTraffic.OnNitroAdded += OnNitroAdded;
            PlayerTraffic.OnNitroStateChanged += PlayerTraffic_OnNitroStateChanged;
            PlayerTraffic.OnNearMiss += PlayerTraffic_OnNearMiss;
            moreNitro.gameObject.SetActive(false);
            nitroFuel.ForEach(x => x.SetActive(false));
            rage.gameObject.SetActive(false);
            mode.gameObject.SetActive(false);
        }

        bool isFull;
        private void PlayerTraffic_OnNearMiss(Vehicle vehicle)
        {
            // Uses Camera.main, not the camera field, to turn the vehicle's world point into the
            // screen position used by both the fuel icon and the banner.
            ui_position = Camera.main.WorldToScreenPoint(vehicle.nearMissPosition);
            FuelAnimation(ui_position);
            // The first inactive banner is reused; if all are showing, this near miss gets no
            // banner.
            var miss = nearMissesBanners.Find(x => !x.activeInHierarchy);
            if (miss != null)
            {
                miss.SetActive(true);
                miss.transform.position = ui_position;
                miss.transform.localScale = Vector3.zero;
                // The banner grows for 0.2 seconds and is hidden through Host.Execute 0.2 seconds
                // after that.
                miss.transform.DOScale(0.06f, 0.2f).SetEase(Ease.OutBack).OnComplete(() => {
                    Host.Execute(this.gameObject, 0.2f, () => { miss.gameObject.SetActive(false); });
                });
            }
        }

        private void NitroNotFull()
        {
            nitroContainer.DOKill();
            nitroContainer.DOScale(1, 0.2f);
        }

        private void NitroFull()
        {
            nitroContainer.DOKill();
            // Pulses between full scale and 0.8 as a yoyo; 1000 loops at 0.2 seconds each last
            // about 200 seconds.
            nitroContainer.DOScale(0.8f, 0.2f).SetLoops(1000, LoopType.Yoyo);

        }

        private void OnNitroAdded(int amount, bool full)
        {
            // Only gains above 2 get the cistern effect; gains of 1 or 2 show only on the bar
            // through Update.
            if (amount > 2)
            {
                MoreNitroCisternAnimation();
                FuelAnimation(moreNitro.transform.position);
            }

        }

        private void PlayerTraffic_OnNitroStateChanged(bool nitroOn)
        {
            if (nitroOn)
            {
                // rage enters from below and leaves upward, while mode enters from above and
                // leaves downward. Each slide takes 0.3 seconds and the exit is delayed 0.6,
                // leaving 0.3 seconds at rest in the centre. The canvas height serves as the
                // offscreen distance.
                rage.gameObject.SetActive(true);
                rage.DOKill();
                rage.DOLocalMoveY(-canvas.sizeDelta.y, 0);
                rage.DOLocalMoveY(0, 0.3f).SetEase(Ease.OutQuart);
                rage.DOLocalMoveY(canvas.sizeDelta.y, 0.3f).SetEase(Ease.InCubic).SetDelay(0.6f).OnComplete(() =>
                {
                    rage.gameObject.SetActive(false);
                });
                mode.gameObject.SetActive(true);
                mode.DOKill();
                mode.DOLocalMoveY(canvas.sizeDelta.y, 0);
                mode.DOLocalMoveY(0, 0.3f).SetEase(Ease.OutQuart);
                
                mode.DOLocalMoveY(-canvas.sizeDelta.y, 0.3f).SetEase(Ease.InCubic).SetDelay(0.6f).OnComplete(() =>
                {
                    mode.gameObject.SetActive(false);
                });
            }
        }

        private void FuelAnimation(Vector3 pos)
        {
            // If every fuel icon is already in flight, no icon is shown.
            var fuel = nitroFuel.Find(x => !x.activeInHierarchy);
            if (fuel != null)
            {
                fuel.SetActive(true);
                fuel.transform.position = pos;
                fuel.transform.DOMove(nitroContainer.transform.position, 0.3f).SetEase(Ease.InOutSine).OnComplete(() =>
                {
                    fuel.gameObject.SetActive(false);
                });
            }
        }

        private void MoreNitroCisternAnimation()
        {
            moreNitro.gameObject.SetActive(true);
            moreNitro.DOKill();
            moreNitro.DOScale(Vector3.zero, 0);
            moreNitro.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutQuart);
            // Grows for 0.2 seconds, holds until 0.4, then shrinks for 0.1 and deactivates.
            moreNitro.DOScale(Vector3.zero, 0.1f).SetDelay(0.4f).SetEase(Ease.OutQuart).OnComplete(() =>
            {
                moreNitro.gameObject.SetActive(false);
            });
        }

        public void SetNitro(float nitro)
        {
            nitroTarget = Mathf.Clamp01(nitro);

        }

        private void Update()
        {
            isFull = false;
            // Ten units of nitro fill the bar: 4 gives 0.4, and 12 clamps to 1.
            SetNitro(PlayerTraffic.nitroCurrencyLocal / 10f);
            // A factor of deltaTime*3 closes about 5% of the gap per frame at 60 fps; a full
            // target uses factor 1 and snaps at once.
            currentNitro = Mathf.Lerp(currentNitro, nitroTarget, nitroTarget == 1 ? 1 : Time.deltaTime * 3);
            isFull = nitroTarget == 1;
            if (isFull)
            {
                nitroContainer.transform.localRotation = Quaternion.Euler(0, 0, Random.Range(-3f, 3f));
            }
            glow.gameObject.SetActive(isFull);
            // The cast truncates: with 10 bars and currentNitro 0.37, index is 3 and bars 0 to 2
            // are lit.
            index = (int)(currentNitro * bars.Count);
            for (int i = 0; i < bars.Count; i++)
            {
                bars[i].SetActive(i < index);
            }
        }
    }
}
