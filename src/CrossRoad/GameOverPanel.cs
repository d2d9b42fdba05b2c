/*
 * Runs the end-of-run screen. Show counts the score up and records a new best, then pops in the
 * continue and reset buttons. While those are up, Update fills a four-second countdown; when it
 * runs out, the level restarts from its starting score. Continue plays a press bounce, sets the
 * video flag and requests a video. The PM.VideoWatched handler resumes play only while the panel
 * is shown and that flag is set. Hide tweens everything out and deactivates the object 0.2 seconds
 * later, while HideInstant does the same at once.
 */
using System.Collections;
using DG.Tweening;
using GameCore;
using UnityEngine;
using UnityEngine.UI;

namespace CrossRoad
{
    public class GameOverPanel : Panel
    {
        public Transform continu,reset;
        public Text score;
        public Transform newbest;
        public Image continueFill;
        public GameObject background;
        /// <summary>
        /// showed gates both the countdown in Update and the video handler. Only Continue sets
        /// video, and Show and the handler clear it, so a video finishing for any other reason does
        /// not resume the game.
        /// </summary>
        private bool showed,video;
        private bool videoUsed;
        public Text levelText;

        private void OnDestroy()
        {
            PM.VideoWatched -= PM_VideoWatched;
        }

        private void Awake()
        {
            // The subscription lasts for the object's whole life, not only while the panel is
            // shown, which is why the handler checks showed itself.
            PM.VideoWatched += PM_VideoWatched;
        }

        private void PM_VideoWatched()
        {
            if (showed && video)
            {
                video = false;
                GameManager.Ins.ContinueGame();
                UI.Instance.SetState(UI.States.Game);
            }
        }

        public override void Show()
        {
            showed = true;
            video = false;
            // Cancels a HideDelay still pending from a recent Hide, which would otherwise
            // deactivate the panel 0.2 seconds after it reappears.
            CancelInvoke("HideDelay");
            gameObject.SetActive(true);
            levelText.gameObject.SetActive(true);
            
            // The buttons start at scale zero here and are grown to scale 5 by ShowCoro once the
            // score and best-score animations finish.
            continu.DOKill();
            continu.DOScale(0, 0.2f).SetEase(Ease.OutQuart);
            reset.DOKill();
            reset.DOScale(0, 0.2f).SetEase(Ease.OutQuart);
            background.SetActive(true);
            score.transform.DOKill();
            score.transform.DOScale(1, 0.2f).SetEase(Ease.OutQuart);
            timer = 0;
            StartCoroutine(ShowCoro());
            // Chunk 0 is shown as "LEVEL 1".
            levelText.text = "LEVEL " + (LevelManager.Chunk + 1);
            base.Show();
        }

        public override void Hide()
        {
            levelText.gameObject.SetActive(false);
            showed = false;
            background.SetActive(false);
            continu.DOKill();
            continu.DOScale(0, 0.2f).SetEase(Ease.OutQuart);
            reset.DOKill();
            reset.DOScale(0, 0.2f).SetEase(Ease.OutQuart);
            score.transform.DOKill();
            score.transform.DOScale(0, 0.2f).SetEase(Ease.OutQuart);
            newbest.gameObject.SetActive(false);
            // Stops ShowCoro and the score count it started, since both run on this component, so
            // the buttons cannot pop back in after hiding.
            StopAllCoroutines();
            // The delay matches the 0.2 second scale-out tweens, so they finish before the object
            // is deactivated.
            Invoke("HideDelay", 0.2f);
            base.Hide();
        }

        private void HideDelay()
        {
            gameObject.SetActive(false);
        }

        public override void HideInstant()
        {
            levelText.gameObject.SetActive(false);

            showed = false;
            background.SetActive(false);
            continu.DOKill();
            continu.DOScale(0, 0).SetEase(Ease.OutQuart);
            reset.DOKill();
            reset.DOScale(0, 0).SetEase(Ease.OutQuart);
            score.transform.DOKill();
            score.transform.DOScale(0, 0).SetEase(Ease.OutQuart);
            newbest.gameObject.SetActive(false);
            StopAllCoroutines();
            gameObject.SetActive(false);
            base.HideInstant();
        }
        

        public void ResetButton()
        {
            reset.DOKill();
            // Snaps to scale 5, then tweens to 4 and back over two yoyo loops (0.2 seconds) as
            // press feedback; the chunk is reset immediately and the restart waits for the bounce
            // to end.
            reset.DOScale(5, 0);
            LevelManager.Ins.ResetChunk();
            reset.DOScale(4, 0.1f).SetEase(Ease.OutQuart).SetLoops(2, LoopType.Yoyo)
                .OnComplete(() =>
                {
                    GameManager.Ins.Restart();
                });
        }

        public void Continue()
        {
            continu.DOKill();
            continu.DOScale(5, 0);

            continu.DOScale(4, 0.1f).SetEase(Ease.OutQuart).SetLoops(2, LoopType.Yoyo)
                .OnComplete(() =>
                {
                    // Only flags the request; the game resumes in PM_VideoWatched.
                    video = true;
                    PM.Instance.TryShowVideo();
                });
        }

        IEnumerator ShowCoro()
        {
            StartCoroutine(GameCore.Animator.IterateValue(score, LevelManager.Ins.StartLevelScore + LevelManager.Ins.LevelScore,
                0.4f, false));
            newbest.gameObject.SetActive(false);
            // Uses <= so a tie also counts: a best of 120 with start score 100 and level score 20
            // gives 120 <= 120, so both BestScore and Score become 120.
            var isHighScore = LevelManager.Ins.BestScore <=
                              LevelManager.Ins.StartLevelScore + LevelManager.Ins.LevelScore;
            if (isHighScore)
            {
                LevelManager.Ins.BestScore =
                    LevelManager.Ins.Score = LevelManager.Ins.StartLevelScore + LevelManager.Ins.LevelScore;
                yield return new WaitForSeconds(0.2f);
                newbest.gameObject.SetActive(true);
                newbest.DOKill();
                newbest.DOScale(1, 0f);
                newbest.transform.DOPunchScale(Vector3.one * 0.8f, 0.4f, 5, 0.3f).SetEase(Ease.Linear);
                yield return new WaitForSeconds(0.4f);
            }

            // Without a new best the wait before the continue button totals 0.2 seconds; with one
            // it is 0.2 + 0.4 + 0.2 = 0.8 seconds.
            yield return new WaitForSeconds(0.2f);
            // Restarts the countdown when the continue button appears, so the four seconds count
            // from then rather than from Show.
            timer = 0;
            continu.DOKill();
            continu.DOScale(5, 0.2f).SetEase(Ease.OutQuart);
            yield return new WaitForSeconds(0.2f);
            reset.DOKill();
            reset.DOScale(5, 0.2f).SetEase(Ease.OutQuart);
        }

        private float timer;
        private void Update()
        {
            if (showed)
            {
                // Dividing by 4 fills the bar from 0 to 1 in four seconds; at 60 fps each frame
                // adds about 0.0042.
                timer += Time.deltaTime / 4;
                // Clamping makes timer land on exactly 1, so the Approximately check fires; showed
                // is then cleared so the restart runs once.
                timer = Mathf.Clamp01(timer);
                continueFill.fillAmount = timer;
                if (Mathf.Approximately(timer, 1))
                {
                    // Running out drops the score back to the level's starting value, discarding
                    // this level's points before restarting.
                    LevelManager.Ins.Score = LevelManager.Ins.StartLevelScore;
                    GameManager.Ins.Restart();
                    showed = false;
                }
            }
        }
    }
}
