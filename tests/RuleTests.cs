/*
 * Calls game rules directly after Start instead of playing them out. The rules covered are level
 * bands and chunk advance, remote-setting parsing and ad counters, best score at game over, nitro
 * limits and drain, and lane parameter interpolation. They also cover vehicle overlap and
 * placement geometry, queues at blocked lanes, audio gating, quality bands and pause events.
 * Static fields set by one test are wiped by the GameTest constructor before the next test, and
 * the assembly attribute runs the tests one at a time.
 */
using System;
using System.Linq;
using Quality;
using UnityEngine;
using Utils;
using Xunit;
using Object = UnityEngine.Object;

namespace CrossRoad.Tests
{
    public class RuleTests : GameTest
    {
        /// <summary>
        /// Counts printed lines equal to the text once surrounding whitespace is trimmed.
        /// </summary>
        int Count(string line) => Printed.Count(l => l.Trim() == line);

        [Fact]
        public void LevelBands_TargetProgressNextChunkAndDeadSequenceWrap()
        {
            Start();
            var lm = LevelManager.Ins;
            // Targets are 15 cars at level 1, 20 from level 2 through 49 and 25 from level 50.
            foreach (var (level, target) in new[] { (1, 15), (2, 20), (49, 20), (50, 25) })
            {
                lm.Level = level;
                Assert.Equal(target, lm.ChunkCarPassedTarget(0));
            }
            lm.Level = 5;
            lm.ChunkCarPassed = 10;
            // At level 5 the target is 20, so 10 passed gives 0.5. 30 passed is capped at 1.
            Assert.Equal(0.5f, lm.LevelProgress());
            lm.ChunkCarPassed = 30;
            Assert.Equal(1f, lm.LevelProgress());

            lm.DeadSequence = 9;
            Assert.Equal(9, lm.DeadSequence);
            // DeadSequence wraps to 0 when it reaches 10.
            lm.DeadSequence = 10;
            Assert.Equal(0, lm.DeadSequence);

            // Sets the chunk and the passed count, then asks for the next chunk. When a transition
            // starts, it waits 12 s so the move finishes before the next case.
            bool Moves(int chunk, int passed)
            {
                LevelManager.ChunkLocal = chunk;
                lm.ChunkCarPassed = passed;
                lm.CheckNextChunk();
                var moving = GameManager.NexChunkTransition;
                if (moving) Wait(12);
                return moving;
            }
            // Each band moves on exactly at its target: at chunk 1, 14 stays and 15 moves, and at
            // chunk 50, 24 stays and 25 moves.
            Assert.False(Moves(1, 14));
            Assert.True(Moves(1, 15));
            Assert.False(Moves(2, 19));
            Assert.True(Moves(49, 20));
            Assert.False(Moves(50, 24));
            Assert.True(Moves(50, 25));
        }

        [Fact]
        public void RemoteSettings_ParseAndAdCountersFireOnMultiplesOnly()
        {
            Start();
            // Missing keys read as false and 0.
            Assert.False(PM.GetRemoteParameterBool("MISSING"));
            Assert.Equal(0, PM.GetRemoteParameterInt("MISSING"));
            PluginManager.SetRemoteParameter("B", "yes");
            PluginManager.SetRemoteParameter("I", "3x");
            // "yes" does not count as true, and "3x" reads as 0 rather than 3.
            Assert.False(PM.GetRemoteParameterBool("B"));
            Assert.Equal(0, PM.GetRemoteParameterInt("I"));

            int Ads() => Count("PluginManager.ShowCachedAdWithVariant GAME");
            PluginManager.SetRemoteParameter("GAME_GAMES_ADS_COUNTER", "3");
            PluginManager.SetRemoteParameter("GAME_DEAD_ADS_COUNTER", "2");
            // 6 is a multiple of both 3 and 2, but with interstitials not yet enabled nothing is
            // shown.
            PM.GamesAdsCounter = PM.DeadsAdsCounter = 6;
            PM.Instance.TryShowGameAds();
            PM.Instance.TryShowDeadAds();
            Assert.Equal(0, Ads());

            PluginManager.SetRemoteParameter("ENABLE_INTERESTITIALS", "true");
            PM.GamesAdsCounter = 4;
            PM.DeadsAdsCounter = 3;
            PM.Instance.TryShowGameAds();
            PM.Instance.TryShowDeadAds();
            Assert.Equal(0, Ads());
            // Counters 4 and 3 are not multiples of 3 and 2, so no ad is shown and both counters
            // are left as they were.
            Assert.Equal((4, 3), (PM.GamesAdsCounter, PM.DeadsAdsCounter));

            PM.GamesAdsCounter = 6;
            PM.Instance.TryShowGameAds();
            // 6 is a multiple of 3, so the game ad shows and its counter goes back to 0. Then 4 is
            // a multiple of 2, so the death ad shows and that counter is reset.
            Assert.Equal((1, 0), (Ads(), PM.GamesAdsCounter));
            PM.DeadsAdsCounter = 4;
            PM.Instance.TryShowDeadAds();
            Assert.Equal((2, 0), (Ads(), PM.DeadsAdsCounter));

            // With a setting of 0, no ad is shown and the counter is left at 3.
            PluginManager.SetRemoteParameter("GAME_GAMES_ADS_COUNTER", "0");
            PM.GamesAdsCounter = 3;
            PM.Instance.TryShowGameAds();
            Assert.Equal((2, 3), (Ads(), PM.GamesAdsCounter));
        }

        [Fact]
        public void GameOver_EqualScoreIsNewBest_LowerKeepsBest_FillResetsToStartScore()
        {
            Start();
            var lm = LevelManager.Ins;
            lm.Score = 20;
            lm.StartLevelScore = 7;
            // ResetChunk sets the score back to the start-of-level score, here from 20 to 7.
            lm.ResetChunk();
            Assert.Equal(7, lm.Score);

            // Sets start, level and best scores so that Score is their sum, ends the game and
            // waits 1.5 s for the panel.
            void GameOver(int start, int level, int best)
            {
                LevelManager.Ins.Score = start + level;
                LevelManager.Ins.StartLevelScore = start;
                LevelManager.Ins.LevelScore = level;
                LevelManager.Ins.BestScore = best;
                GameManager.Ins.GameOver();
                Wait(1.5f);
            }
            var panel = (GameOverPanel)UI.Instance.gameoverPanel;
            // 10 + 5 = 15 equals the best of 15, which counts as a new best. Five seconds later
            // the score and its text are back at the start score of 10.
            GameOver(10, 5, 15);
            Assert.True(panel.newbest.gameObject.activeSelf);
            Assert.Equal(15, LevelManager.Ins.BestScore);
            Wait(5);
            Assert.Equal(10, LevelManager.Ins.Score);
            Assert.Equal("10", LevelManager.Ins.scoreText.text);

            // 15 is below 16, so the banner stays hidden and the best of 16 is kept. The panel is
            // read again from UI.
            GameOver(10, 5, 16);
            panel = (GameOverPanel)UI.Instance.gameoverPanel;
            Assert.True(panel.gameObject.activeSelf);
            Assert.False(panel.newbest.gameObject.activeSelf);
            Assert.Equal(16, LevelManager.Ins.BestScore);
            Wait(5);
            Assert.Equal(10, LevelManager.Ins.Score);
        }

        [Fact]
        public void Nitro_ClampsSpendsOnlyWhenEnoughAndDrainsFrozenDuringTransition()
        {
            Start();
            var traffic = PlayerTraffic.Ins;
            PlayerTraffic.NitroCurrency = 15;
            // Currency is held between 0 and 10: 15 is stored as 10 and -3 as 0.
            Assert.Equal(10, PlayerTraffic.NitroCurrency);
            PlayerTraffic.NitroCurrency = -3;
            Assert.Equal(0, PlayerTraffic.NitroCurrency);

            PlayerTraffic.NitroCurrency = 2;
            // Asking for more than is held fails and spends nothing. Asking for exactly what is
            // held succeeds and leaves 0.
            Assert.False(traffic.TryGetNitro(3));
            Assert.Equal(2, PlayerTraffic.NitroCurrency);
            Assert.True(traffic.TryGetNitro(2));
            Assert.Equal(0, PlayerTraffic.NitroCurrency);

            PlayerTraffic.NitroCurrency = 10;
            traffic.ActivateNitro(2);
            Wait(0.4f);
            // 10 drops to 9 within 0.4 s, stays at 9 through a second of chunk transition and
            // reaches 6 0.6 s after the transition ends.
            Assert.Equal(9, PlayerTraffic.NitroCurrency);
            GameManager.NexChunkTransition = true;
            Wait(1);
            Assert.Equal(9, PlayerTraffic.NitroCurrency);
            GameManager.NexChunkTransition = false;
            Wait(0.6f);
            Assert.Equal(6, PlayerTraffic.NitroCurrency);
        }

        [Fact]
        public void CityInterpolation_ClampsToSectionsAndWritesAllLaneValues()
        {
            Start();
            var city = GameManager.Ins.CurrentCity;
            // Every lane gets the same sections, so one check can cover all lanes.
            foreach (var lane in city.cityData.enemyLanesData)
            {
                (lane.intervalSection1, lane.intervalSection2, lane.SpeedSection) = (new Vector2(4, 6), new Vector2(2, 3), new Vector2(0.25f, 0.4f));
            }
            void Check(float time, float min, float max, float speed)
            {
                city.InterpolateParameters(time);
                Assert.All(city.cityData.enemyLanesData, lane =>
                {
                    Assert.Equal(new Vector2(min, max), lane.interval);
                    Assert.Equal((min, max), (lane.minInterval, lane.maxInterval));
                    Assert.Equal(speed, lane.Speed, 4);
                });
            }
            // Time is clamped to 0..1: -0.5 gives section 1 and 1.5 gives section 2. At 0.5, (4 +
            // 2) / 2 = 3, (6 + 3) / 2 = 4.5 and (0.25 + 0.4) / 2 = 0.325. The interval, min, max
            // and speed fields must all agree.
            Check(-0.5f, 4, 6, 0.25f);
            Check(1.5f, 2, 3, 0.4f);
            Check(0.5f, 3, 4.5f, 0.325f);
        }

        [Fact]
        public void VehicleGeometry_OverlapGrowsSecondBoxOnly_AdjacentPositionsBothOverloads()
        {
            Start();
            // Spawns a stopped copy of a prefab at a given spot.
            Vehicle Car(GameObject prefab, Vector3 position)
            {
                var car = Object.Instantiate(prefab).GetComponent<Vehicle>();
                car.StopMoving = true;
                car.transform.position = position;
                return car;
            }
            var car = Car(VehiclesContainer.Ins.tier1[0], Vector3.zero);
            var bus = Car(VehiclesContainer.Ins.tier3[0], new Vector3(0, 0, 0));
            Assert.Equal(new Vector3(2, 1.5f, 4), car.bounds.size);
            Assert.Equal(new Vector3(2.5f, 1.5f, 8), bus.bounds.size);

            // The values fit a rule where only the second box's half-size grows by the margin. In
            // x: 1 + (1 + 1.5) = 3.5 > 3.4 overlaps, 1 + 1.5 = 2.5 does not, and 3.5 < 4.5 does
            // not. In z: 2 + 3.5 = 5.5 > 5.4 overlaps, while 2 + 3 = 5 does not. Growing both
            // boxes would give 5 > 4.5 at offset 4.5 and make that case overlap.
            Assert.True(Vehicle.AreOverlapping(car.bounds, car.bounds, new Vector3(3.4f, 0, 0), 1.5f));
            Assert.False(Vehicle.AreOverlapping(car.bounds, car.bounds, new Vector3(3.4f, 0, 0), 0.5f));
            Assert.False(Vehicle.AreOverlapping(car.bounds, car.bounds, new Vector3(4.5f, 0, 0), 1.5f));
            Assert.True(Vehicle.AreOverlapping(car.bounds, car.bounds, new Vector3(0, 0, 5.4f), 1.5f));
            Assert.False(Vehicle.AreOverlapping(car.bounds, car.bounds, new Vector3(0, 0, 5.4f), 1f));

            car.transform.position = new Vector3(10, 0, 5);
            // Side by side, the bus goes toward x 0: 10 - 1 - 1 - 1.25 = 6.75, with z kept. With
            // false, it goes behind along z toward 0: 5 - 2 - 1 - 4 = -2. For a car at -10, -5
            // both results mirror.
            Assert.Equal(new Vector3(6.75f, 0, 5), Vehicle.AdjacentPositions(car, bus, 1));
            Assert.Equal(new Vector3(10, 0, -2), Vehicle.AdjacentPositions(car, bus, 1, false));
            car.transform.position = new Vector3(-10, 0, -5);
            Assert.Equal(new Vector3(-6.75f, 0, -5), Vehicle.AdjacentPositions(car, bus, 1));
            Assert.Equal(new Vector3(-10, 0, 2), Vehicle.AdjacentPositions(car, bus, 1, false));

            bus.transform.position = new Vector3(0, 0, -7);
            // The point overload treats the point as having no size: 10 - 1 - 1.25 = 7.75, with z
            // taken from the bus. With false, x stays the point's and z = 5 - 1 - 4 = 0, or -20 +
            // 1 + 4 = -15 on the other side. Height is always 0.
            Assert.Equal(new Vector3(7.75f, 0, -7), Vehicle.AdjacentPositions(new Vector3(10, 3, 5), bus, 1));
            Assert.Equal(new Vector3(10, 0, 0), Vehicle.AdjacentPositions(new Vector3(10, 3, 5), bus, 1, false));
            Assert.Equal(new Vector3(-7.75f, 0, -7), Vehicle.AdjacentPositions(new Vector3(-10, 3, -20), bus, 1));
            Assert.Equal(new Vector3(-10, 0, -15), Vehicle.AdjacentPositions(new Vector3(-10, 3, -20), bus, 1, false));
        }

        [Fact]
        public void BlockedLane_QueuesCarsBeforeStopLine_ReleaseClearsDownturn()
        {
            Start();
            var lanes = GameManager.Ins.CurrentCity.enemyLanes;
            lanes.ForEach(l => l.BlockRoad(true));
            Wait(20);
            var queued = 0;
            foreach (var lane in lanes)
            {
                var dir = lane.laneDirection.x;
                var cars = lane.blockedCars;
                for (var i = 0; i < cars.Count; i++)
                {
                    var length = cars[i].bounds.size.x;
                    // The first car waits with its front 10 units short of the centre on its own
                    // side, and each next car stands 1 unit behind the one ahead. Example with dir
                    // 1 and cars of length 4: -12, then -12 - (2 + 2 + 1) = -17.
                    var expected = i == 0
                        ? -dir * (10 + length / 2)
                        : cars[i - 1].transform.position.x - dir * (cars[i - 1].bounds.size.x / 2 + length / 2 + 1);
                    Assert.True(cars[i].downturn);
                    Assert.Equal(expected, cars[i].target.x, 0.5f);
                    Assert.Equal(lane.transform.position.z, cars[i].target.z, 3);
                    // Only the first two cars are expected to have reached their targets; cars
                    // further back may still be rolling.
                    if (i < 2)
                    {
                        Assert.Equal(cars[i].target.x, cars[i].transform.position.x, 0.5f);
                    }
                }
                Assert.All(lane.spawnCar.cars.Except(cars), c => Assert.False(c.downturn));
                queued += cars.Count;
            }
            Assert.True(queued >= 4, "cars queued: " + queued);

            // Opening the lanes clears downturn on every lane car at once, and the front car
            // drives past x -10 within 3 s.
            lanes.ForEach(l => l.BlockRoad(false));
            Assert.All(lanes.SelectMany(l => l.spawnCar.cars), c => Assert.False(c.downturn));
            var front = lanes[0].blockedCars[0];
            Wait(3);
            Assert.True(front.transform.position.x > -10);
        }

        [Fact]
        public void Audio_GatedBySoundsOn_RampageNotRestarted_StopSounds()
        {
            Start();
            var audio = AudioManager.Instance;
            AudioManager.SoundsOn = false;
            audio.Sound(AudioManager.Sounds.fanfar);
            audio.Sound(AudioManager.Sounds.rampage);
            // With SoundsOn false, neither sound starts.
            Assert.False(audio.fanfar.isPlaying || audio.rampage.isPlaying);

            AudioManager.SoundsOn = true;
            audio.Sound(AudioManager.Sounds.fanfar);
            audio.Sound(AudioManager.Sounds.rampage);
            audio.Sound(AudioManager.Sounds.rampage);
            audio.Sound(AudioManager.Sounds.plane);
            // Rampage is asked for twice but prints once, so a sound already playing is not
            // started again.
            Assert.Equal((1, 1, 1), (Count("sound: fanfare"), Count("sound: rampage"), Count("sound: plane")));

            audio.StopSound(AudioManager.Sounds.rampage);
            audio.StopSound(AudioManager.Sounds.plane);
            Assert.False(audio.rampage.isPlaying || audio.plane.isPlaying);
            // After StopSound, both sounds start and print again.
            audio.Sound(AudioManager.Sounds.rampage);
            audio.Sound(AudioManager.Sounds.plane);
            Assert.Equal((2, 2), (Count("sound: rampage"), Count("sound: plane")));
            audio.StopAllSounds();
            Assert.False(audio.rampage.isPlaying || audio.plane.isPlaying);
        }

        [Fact]
        public void Quality_MemoryBandsWrapAroundClampAndFrameRate()
        {
            Start();
            var quality = Object.FindObjectOfType<QualitySettingsController>();
            // Memory bands: up to 2048 MB gives 0, up to 3072 gives 1, up to 4096 gives 2 and
            // anything above gives 3.
            foreach (var (memory, level) in new[] { (2048, 0), (2049, 1), (3072, 1), (3073, 2), (4096, 2), (4097, 3) })
            {
                SystemInfo.systemMemorySize = memory;
                Assert.Equal(level, quality.DefaultQualityLevel);
            }

            quality.SetQualityLevel(QualitySettingsController.QualityType.ULTRA);
            // Next wraps from ULTRA to LOW at 30 fps, then MEDIUM at 60. Two steps back go from
            // MEDIUM through LOW and wrap to ULTRA, index 3.
            quality.SetNextQualityLevel();
            Assert.Equal((QualitySettingsController.QualityType.LOW, 30), (quality.QualityLevelType, Application.targetFrameRate));
            quality.SetNextQualityLevel();
            Assert.Equal((QualitySettingsController.QualityType.MEDIUM, 60), (quality.QualityLevelType, Application.targetFrameRate));
            quality.SetPrevQualityLevel();
            quality.SetPrevQualityLevel();
            Assert.Equal((QualitySettingsController.QualityType.ULTRA, 60), (quality.QualityLevelType, Application.targetFrameRate));
            Assert.Equal(3, quality.QualityLevel);

            // Out-of-range levels are clamped: -2 becomes 0 at 30 fps, and 7 becomes 3.
            quality.SetQualityLevel(-2);
            Assert.Equal((0, 30), (QualitySettings.GetQualityLevel(), Application.targetFrameRate));
            quality.SetQualityLevel(7);
            Assert.Equal((3, 3), (QualitySettings.GetQualityLevel(), quality.QualityLevel));
        }

        [Fact]
        public void PauseHelper_RaisesOneEventPerChangeOfState()
        {
            Start();
            var events = new System.Collections.Generic.List<bool>();
            ApplicationPauseHelper.ApplicationPausedEvent += events.Add;
            UnityEngine.Engine.ApplicationPause(true);
            // Repeating the same pause state raises no second event, so only changes are reported.
            UnityEngine.Engine.ApplicationPause(true);
            Assert.Equal(new[] { true }, events);
            Assert.True(ApplicationPauseHelper.IsApplicationPaused);
            UnityEngine.Engine.ApplicationPause(false);
            UnityEngine.Engine.ApplicationPause(false);
            Assert.Equal(new[] { true, false }, events);
        }
    }
}
