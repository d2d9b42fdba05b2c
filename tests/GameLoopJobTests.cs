using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CrossRoadExample;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace CrossRoad.Tests
{
    /// <summary>One test a job, played as the example plays the scene.</summary>
    public class GameLoopJobTests : GameTest
    {
        static GameOverPanel Over => (GameOverPanel)UI.Instance.gameoverPanel;
        static ProgressBar Bar => GamePanel.Instance.progressBar;

        static void WaitUntil(Func<bool> done, float seconds, bool held = false)
        {
            for (var t = 0f; t < seconds && !done(); t += 1 / 60f)
            {
                Game.Play(1 / 60f, held);
            }
        }

        static void Crash() => WaitUntil(() => GameManager.IsGameOver, 20, true);

        static string Prefs(params (string key, int value)[] values)
        {
            var path = Path.Combine(Path.GetTempPath(), "crossroad-" + Guid.NewGuid() + ".prefs");
            AppDomain.CurrentDomain.ProcessExit += (_, _) => File.Delete(path);
            PlayerPrefs.UseFile(path);
            foreach (var (key, value) in values)
            {
                PlayerPrefs.SetInt(key, value);
            }
            return path;
        }

        [Fact]
        public void Start_SpawnsSavedChunkAndNext_AndProgressBestSoundQualityComeBackNextLaunch()
        {
            var prefs = Prefs(("Chunk", 4));
            Start(prefs);
            var gm = GameManager.Ins;
            Assert.Equal((4, Locations.America, 0f), (gm.CurrentCity.level, gm.CurrentCity.location, gm.CurrentCity.transform.position.z));
            Assert.Equal((5, Locations.Europe, 400f), (gm.LastSpawnedCity.level, gm.LastSpawnedCity.location, gm.LastSpawnedCity.transform.position.z));
            Assert.All(gm.LastSpawnedCity.enemyLanes, l => Assert.Empty(l.spawnCar.cars));
            Assert.Equal(new Vector3(0, 60, -40), Camera.main.transform.position - gm.CurrentCity.transform.position);
            Assert.Equal(("5", "6"), (Bar.lvl1.text, Bar.lvl2.text));
            Assert.Contains("sound: theme", Printed);
            Assert.True(GamePanel.Instance.startLevelPopup.gameObject.activeSelf);
            var enemy = Cars(false).First();
            var x = enemy.transform.position.x;
            Wait(1);
            Assert.NotEqual(x, enemy.transform.position.x);
            Assert.NotEmpty(Cars(true));

            Click("GamePanel.Sound");
            Click("QualitySettingsController.SwitchQualityLevel");
            var quality = QualitySettings.GetQualityLevel();
            PlaySafely(() => LevelManager.Ins.Score > 0, 30);
            Crash();
            Wait(2);
            var best = LevelManager.Ins.BestScore;
            Assert.True(best > 0 && Over.newbest.gameObject.activeSelf);

            using (var next = new GameLoopJobTests()) // the next launch: static state reset, output captured anew
            {
                Start(prefs);
                Assert.Equal(4, GameManager.Ins.CurrentCity.level);
                Assert.Equal(best.ToString(), LevelManager.Ins.scoreText.text);
                Assert.Equal(best, LevelManager.Ins.BestScore);
                Assert.True(GamePanel.Instance.soundOff.activeSelf && !GamePanel.Instance.soundOn.activeSelf && AudioListener.pause);
                Assert.DoesNotContain("sound: theme", next.Printed);
                Assert.Equal(quality, QualitySettings.GetQualityLevel());
                Assert.False(GamePanel.Instance.startLevelPopup.gameObject.activeSelf);
            }
        }

        [Fact]
        public void Tap_StartsRun_SoundToggleShrinks_PluginInGame()
        {
            Start();
            Wait(1);
            var toggle = GamePanel.Instance.soundContainer.transform;
            Assert.Equal((1f, PMGameState.Menu), (toggle.localScale.x, PluginManager.GameState));
            Hold(0);
            Wait(0.5f);
            Assert.Equal((0f, PMGameState.InGame), (toggle.localScale.x, PluginManager.GameState));
            Assert.Contains("PluginManager.SetGameState InGame", Printed);
        }

        [Fact]
        public void HoldGivesGreenAndCarsGo_ReleaseGivesRedAndCarsQueue()
        {
            Start();
            Wait(2.5f);
            var lane = GameManager.Ins.CurrentCity.playerLanes[0];
            Assert.DoesNotContain(Cars(true), c => c.transform.position.z > -10);
            Hold(1.5f);
            Assert.True(lane.greenLight.activeSelf && !lane.redLight.activeSelf);
            Assert.Contains(Cars(true), c => c.transform.position.z > -10);
            Assert.Contains(Printed, l => l.StartsWith("sound: cars start"));
            Wait(0.5f);
            var queue = Cars(true).Where(c => c.up.z <= -10).ToList();
            Wait(3.5f);
            Assert.True(lane.redLight.activeSelf && !lane.greenLight.activeSelf);
            var z = queue.Select(c => c.transform.position.z).ToList();
            Wait(1);
            Assert.True(queue.Count >= 3 && z.Max() > -16);
            Assert.All(queue.Zip(z), q => Assert.True(q.First.up.z <= -10 && Math.Abs(q.First.transform.position.z - q.Second) < 0.05f, q.First.name + " at " + q.First.transform.position.z));
        }

        [Fact]
        public void PlayerTraffic_SpawnsAtInterval_Tier1And2Cars_RemovedAfter300Units()
        {
            Start();
            var spawned = new Dictionary<Vehicle, float>();
            WaitUntil(() =>
            {
                Cars(true).Where(c => !spawned.ContainsKey(c)).ToList().ForEach(c => spawned[c] = Time.timeSinceLevelLoad);
                return false;
            }, 4);
            var times = spawned.Values.OrderBy(t => t).ToList();
            Assert.True(times.Count >= 4);
            Assert.All(times.Skip(1).Zip(times, (a, b) => a - b), gap => Assert.InRange(gap, 0.9f, 1.2f));

            var first = spawned.Keys.First();
            var lastZ = 0f;
            var lengths = new HashSet<float>();
            PlaySafely(() =>
            {
                Cars(true).ForEach(c => lengths.Add((float)Math.Round(c.bounds.size.z, 1)));
                if (first) lastZ = first.transform.position.z;
                return !first;
            }, 30);
            Assert.False(first);
            Assert.InRange(lastZ + 80, 298f, 320f);
            Assert.Equal(new[] { 4f, 5.5f }, lengths.OrderBy(l => l));
        }

        [Fact]
        public void EnemyTraffic_PrefilledLanes_ChunkInterpolatedIntervalAndSpeed_Trams_Cisterns()
        {
            Start(Prefs(("Chunk", 93)));
            var lanes = GameManager.Ins.CurrentCity.enemyLanes;
            Assert.All(lanes, l => Assert.Contains(l.spawnCar.cars, c => Math.Abs(c.transform.position.x - l.start.position.x) > 5));
            var cars = lanes.Select(l => l.spawnCar.cars.First()).ToList();
            var x = cars.Select(c => c.transform.position.x).ToList();
            Wait(1);
            Assert.Equal(new[] { 19.5, 19.5, 15 }, cars.Select((c, i) => Math.Round(Math.Abs(c.transform.position.x - x[i]), 1)));

            var seen = new Dictionary<Vehicle, (Lane lane, float time)>();
            var prefilled = lanes.SelectMany(l => l.spawnCar.cars).ToList();
            WaitUntil(() =>
            {
                lanes.ForEach(l => l.spawnCar.cars.ForEach(c => seen.TryAdd(c, (l, Time.timeSinceLevelLoad))));
                return Time.timeSinceLevelLoad > 20 && seen.Keys.Any(c => c.gameObject.tag == "Cistern");
            }, 120);
            float[] Gaps(Lane l)
            {
                var t = seen.Where(p => p.Value.lane == l && !prefilled.Contains(p.Key)).Select(p => p.Value.time).ToList();
                return t.Skip(1).Zip(t, (a, b) => a - b).ToArray();
            }
            Assert.All(lanes, l =>
            {
                var (min, max) = l.tram ? (9f, 12f) : (3.75f, 5.25f);
                Assert.InRange(l.spawnCar.interval, min, max);
                Assert.True(Gaps(l).Length >= 2 && Gaps(l).All(g => g >= min && g < max + 1.1f));
                Assert.All(l.spawnCar.cars, c => Assert.Equal(l.tram, Math.Round(c.bounds.size.x) == 16));
            });
            Assert.Contains(seen.Keys, c => c.gameObject.tag == "Cistern");
        }

        [Fact]
        public void ScoreGate_AddsScoreAndFillsBar_15CarsMoveOnToNextCity()
        {
            Start();
            Wait(2.5f);
            PlaySafely(() => LevelManager.Ins.Score == 1, 30);
            Assert.Equal("1", LevelManager.Ins.scoreText.text);
            Wait(1.5f);
            Assert.InRange(Bar.fillBar.transform.localScale.x, 0.05f, 0.2f);
            PlaySafely(() => LevelManager.Chunk == 1, 120);
            Assert.Equal(15, LevelManager.Ins.Score);
            Assert.Contains("sound: fanfare", Printed);
            Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "confetti(Clone)");
            Wait(6);
            Assert.Equal(new Vector3(0, 60, 360), Camera.main.transform.position);
            Assert.Equal(("2", "3", 1), (Bar.lvl1.text, Bar.lvl2.text, LevelManager.Ins.Level));
            Assert.True(Bar.fillBar.transform.localScale.x < 0.05f);
            Assert.False(GameManager.Ins.PrevCity);
        }

        [Fact]
        public void NewLocation_ShowsBanner_SwapsWater_ShowsStartPopup()
        {
            Start();
            Wait(2.5f);
            var water = Object.FindObjectOfType<EnviromentManager>().waterMaterial;
            var popup = GamePanel.Instance.startLevelPopup;
            Assert.Equal("water America", water.mainTexture.name);
            var sameLocationShown = false;
            Click("GamePanel.NextLvl");
            WaitUntil(() => sameLocationShown |= GamePanel.Instance.changeLevelPopup.activeSelf || popup.gameObject.activeSelf, 6);
            Assert.False(sameLocationShown);
            Click("GamePanel.NextLvl");
            Wait(1);
            Assert.True(GamePanel.Instance.changeLevelPopup.activeSelf);
            Assert.Equal("water Europe", water.mainTexture.name);
            WaitUntil(() => popup.gameObject.activeSelf, 8);
            Assert.Equal(new[] { Locations.Europe, Locations.Europe },
                new[] { popup.flags, popup.names }.Select(s => s.GetComponentsInChildren<LocationScript>().Single().location));
        }

        [Fact]
        public void Crash_Explodes_GameOverPanelCountsUpSavesBest_DeathAd_AutoRestartAtChunkStartScore()
        {
            Start(Prefs(("Score", 5), ("BestScore", 6)));
            PluginManager.SetRemoteParameter("ENABLE_INTERESTITIALS", "true");
            PluginManager.SetRemoteParameter("GAME_DEAD_ADS_COUNTER", "1");
            Wait(2.5f);
            PlaySafely(() => LevelManager.Ins.Score > 6, 60);
            Crash();
            var score = LevelManager.Ins.Score;
            Assert.True(score > 6);
            Assert.Contains(Printed, l => l.StartsWith("sound: explosion"));
            Assert.Contains(Printed, l => l.StartsWith("sound: collision"));
            Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "explosion(Clone)");
            Assert.Contains(Object.FindObjectsOfType<Vehicle>(), v => v.isPlayer && v.isDamaged
                && !v.GetComponent<VehicleView>().normalModel.GetComponentInChildren<BoxCollider>(true).enabled);
            WaitUntil(() => Over.gameObject.activeSelf, 2);
            Assert.False(GamePanel.Instance.gameObject.activeSelf);
            Assert.Contains("PluginManager.ShowCachedAdWithVariant GAME", Printed);
            var counted = new List<int>();
            WaitUntil(() => { counted.Add(int.Parse(Over.score.text)); return false; }, 1);
            Assert.Contains(counted, n => n > 0 && n < score);
            Assert.Equal((score, score, "LEVEL 1"), (counted.Last(), LevelManager.Ins.BestScore, Over.levelText.text));
            Assert.True(Over.newbest.gameObject.activeSelf);
            Wait(2);
            Assert.InRange(Over.continueFill.fillAmount, 0.3f, 0.8f);
            var loaded = Time.timeSinceLevelLoad;
            WaitUntil(() => Time.timeSinceLevelLoad < loaded, 3);
            Wait(0.5f);
            Assert.True(Time.timeSinceLevelLoad < 1);
            Assert.Equal(("5", 5, score), (LevelManager.Ins.scoreText.text, LevelManager.Ins.Score, LevelManager.Ins.BestScore));
        }

        [Fact]
        public void Continue_RewardedVideoResumesRun_NoVideoAdsWhenNoneReady()
        {
            Start();
            PluginManager.Fill = false;
            Wait(2.5f);
            Crash();
            Wait(2.5f);
            Click("GameOverPanel.Continue");
            Wait(0.5f);
            Assert.Contains("PluginManager.ShowVideoForCoin GAME", Printed);
            Assert.True(GamePanel.Instance.gameObject.activeSelf && !Over.gameObject.activeSelf && !GameManager.IsGameOver);
            var loaded = Time.timeSinceLevelLoad;
            Crash();
            Assert.True(GameManager.IsGameOver && Time.timeSinceLevelLoad > loaded);
            Wait(2.5f);
            Click("GameOverPanel.Continue");
            Wait(0.5f);
            Assert.Contains("PluginManager.ShowPopup Video: No video ads. [OK]", Printed);
            Assert.True(Over.gameObject.activeSelf && GameManager.IsGameOver);
        }

        [Fact]
        public void Restart_ByPanelEscapeAndResetButton_GameAds_PersistentObjectsSurvive()
        {
            Start();
            PluginManager.SetRemoteParameter("ENABLE_INTERESTITIALS", "true");
            PluginManager.SetRemoteParameter("GAME_GAMES_ADS_COUNTER", "1");
            var audio = AudioManager.Instance;
            var pm = PM.Instance;
            void Restarts(Action restart)
            {
                Wait(1);
                restart();
                Wait(0.5f);
                Assert.True(Time.timeSinceLevelLoad < 0.6f);
            }
            Restarts(() => Click("GamePanel.Restart"));
            Restarts(() => Game.Command("key Escape"));
            Restarts(() =>
            {
                PlaySafely(() => LevelManager.Ins.Score > 0, 30);
                Crash();
                Wait(2.5f);
                Click("GameOverPanel.ResetButton");
            });
            Assert.Equal("0", LevelManager.Ins.scoreText.text);
            Assert.Equal(3, Printed.Count(l => l == "PluginManager.ShowCachedAdWithVariant GAME"));
            Assert.Equal(new object[] { audio, pm, audio, pm },
                new object[] { AudioManager.Instance, PM.Instance, Object.FindObjectsOfType<AudioManager>().Single(), Object.FindObjectsOfType<PM>().Single() });
            Assert.Single(Printed, "sound: theme");
        }
    }
}
