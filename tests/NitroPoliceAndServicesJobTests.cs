/*
 * Plays the whole game through the GameTest helpers and checks what a player would see: near-miss
 * and cistern nitro payouts, the nitro boost and its looks, police cars that close the cross
 * lanes, the debug, sound and quality buttons, reminders, ads, scene callbacks and city signs.
 * Each test starts a fresh scene and advances simulated time with Wait or Hold. It then reads the
 * result from static game fields, from scene objects or from the printed log lines. Put stages a
 * near miss or a crash by stopping an enemy car and placing it beside or on a player car.
 */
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
    public class NitroPoliceAndServicesJobTests : GameTest
    {
        /// <summary>
        /// An expression-bodied property, so the gauge is looked up again on each access and always
        /// comes from the scene currently loaded.
        /// </summary>
        static NitroProgress Gauge => Object.FindObjectOfType<NitroProgress>();

        /// <summary>Parks an enemy car beside (gap > 0) or onto (gap 0) a player car, as cross traffic would.</summary>
        static Vehicle Put(Vehicle player, float gap, Vehicle enemy = null)
        {
            // By default this takes the first enemy that is not tagged Cistern, because a cistern
            // collision has its own payout (see the cistern test). First throws if there is no
            // such car.
            enemy ??= Cars(false).First(v => v.tag != "Cistern");
            // Stops the enemy so it stays where it is put instead of driving on with its lane.
            enemy.StopMoving = true;
            var p = player.transform.position;
            // Example: a player at x 0 with extents.x 1, a gap of 2 and an enemy with extents.x 1
            // gives x = 0 + 1 + 2 + 1 = 4, leaving 2 units between the sides. A gap of 0 puts both
            // centres on the same x, so the boxes overlap as in a crash. Height is forced to 0 and
            // z is copied from the player.
            enemy.transform.position = new Vector3(p.x + (gap > 0 ? player.bounds.extents.x + gap + enemy.bounds.extents.x : 0), 0, p.z);
            return enemy;
        }

        [Fact]
        public void NearMiss_PaysTwoNitroAfterAFifthOfASecond_WithBannerAndFuel_CrashCancelsIt()
        {
            Start();
            Wait(3);
            // Sorted by z descending, so cars[0] is the player car furthest along its road and
            // cars[1] is the next one.
            var cars = Cars(true).OrderByDescending(v => v.transform.position.z).ToList();
            // Banners already showing are counted first, so only the banner added by this near
            // miss is measured.
            var banners = Gauge.nearMissesBanners.Count(b => b.activeSelf);
            Put(cars[0], 2);
            // After 0.1 s nothing is paid yet. By 0.25 s the payout of 2 has arrived, which puts
            // the delay between those two times.
            Wait(0.1f);
            Assert.Equal(0, PlayerTraffic.nitroCurrencyLocal);
            Wait(0.15f);
            Assert.Equal(2, PlayerTraffic.nitroCurrencyLocal);
            Assert.Contains(Gauge.nitroFuel, f => f.activeSelf);
            // The banner check is worked out now and asserted last, after the crash part has run.
            var bannerShown = Gauge.nearMissesBanners.Count(b => b.activeSelf) == banners + 1;
            // The second car gets a near miss and is hit within 0.1 s, before its payout is due.
            // Its pending 2 nitro must then be dropped, so the total stays at 2.
            var enemy = Put(cars[1], 2);
            Wait(0.1f);
            Put(cars[1], 0, enemy);
            Wait(0.5f);
            Assert.True(cars[1].isDamaged);
            Assert.Equal(2, PlayerTraffic.nitroCurrencyLocal);
            Assert.True(bannerShown, "a near-miss banner pops up");
        }

        [Fact]
        public void NitroButton_StartsNitro_SwapsLooksSoundLightsAndShakes_ThenDrainsInFourSeconds()
        {
            Start();
            Wait(2);
            var env = Object.FindObjectOfType<EnviromentManager>();
            // Camera position before nitro; the shake is detected as any change from it, and the
            // same value is expected back once nitro ends.
            var camera = Camera.main.transform.position;
            Click("GamePanel.Nitro");
            Wait(0.1f);
            var car = Cars(true)[0];
            Assert.True(PlayerTraffic.NitroActivated);
            Assert.Contains("sound: rampage", Printed);
            Assert.Same(car.view.nitroMaterial, car.view.normalModel.GetComponent<MeshRenderer>().sharedMaterial);
            Assert.True(car.view.nitroStreak.gameObject.activeSelf);
            Assert.Same(env.cityNitroTexture, env.cityMaterial.mainTexture);
            Assert.Same(env.nitroTexture, env.waterMaterial.mainTexture);
            Assert.True(env.lightNitro.activeSelf && !env.lightNormal.activeSelf);
            Assert.NotEqual(camera, Camera.main.transform.position);
            // Nitro is still active 3.5 s after the click and is off by 5 s, with the currency
            // fully spent.
            Wait(3.4f);
            Assert.True(PlayerTraffic.NitroActivated);
            Wait(1.5f);
            Assert.False(PlayerTraffic.NitroActivated);
            Assert.Equal(0, PlayerTraffic.nitroCurrencyLocal);
            Assert.Same(car.view.normalMaterial, car.view.normalModel.GetComponent<MeshRenderer>().sharedMaterial);
            Assert.Same(env.cityNormalTexture, env.cityMaterial.mainTexture);
            // The water texture is compared by its name rather than by reference.
            Assert.Equal("water America", env.waterMaterial.mainTexture.name);
            Assert.True(env.lightNormal.activeSelf && !env.lightNitro.activeSelf);
            Assert.Equal(camera, Camera.main.transform.position);
        }

        [Fact]
        public void NitroCars_SurviveHits_AndLeaveTheLaneAtTheNitroGate()
        {
            Start();
            Wait(3);
            Click("GamePanel.Nitro");
            // Hold plays with the player's light green, so player cars keep driving while nitro is
            // on. The second click comes after 2 s of holding.
            Hold(2);
            Click("GamePanel.Nitro");
            // The frontmost player car is rammed during nitro. The enemy is the one damaged, and
            // the run is not lost.
            var hit = Put(Cars(true).OrderByDescending(v => v.transform.position.z).First(), 0);
            Hold(3.5f);
            Assert.True(hit.isDamaged);
            Assert.False(GameManager.IsGameOver);
            var player = Object.FindObjectsOfType<Vehicle>().Where(v => v.isPlayer).ToList();
            Assert.DoesNotContain(player, v => v.isDamaged);
            // Cars past z 62 must have left PlayerTraffic's car list at the nitro gate, while cars
            // below z 58 are still listed; the band between is not checked.
            var gone = player.Where(v => v.transform.position.z > 62).ToList();
            Assert.NotEmpty(gone);
            Assert.All(gone, v => Assert.DoesNotContain(v, PlayerTraffic.Ins.cars));
            Assert.Contains(player, v => v.transform.position.z < 58 && PlayerTraffic.Ins.cars.Contains(v));
        }

        [Fact]
        public void CisternHit_PaysFiveNitro_FullGaugeStartsNitro_RunGoesOn()
        {
            // A temporary prefs file with tab-separated key and value starts the run with 5 nitro.
            var prefs = Path.GetTempFileName();
            File.WriteAllText(prefs, "NitroCurrency\t5\n");
            // With seed 14, the enemy traffic after one second is expected to hold exactly one
            // cistern; Single throws if there are none or several.
            Start(prefs, seed: 14);
            Wait(1);
            var cistern = Cars(false).Single(v => v.tag == "Cistern");
            // Hitting the cistern pays five: 5 saved plus 5 makes the full gauge of 10 (the cap
            // shown in RuleTests). This shows moreNitro and starts nitro, and the run goes on.
            Put(Cars(true).First(), 0, cistern);
            Wait(0.1f);
            Assert.True(cistern.isDamaged);
            Assert.True(Gauge.moreNitro.gameObject.activeSelf);
            Assert.True(PlayerTraffic.NitroActivated);
            Wait(2);
            Assert.False(GameManager.IsGameOver);
            Assert.False(UI.Instance.gameoverPanel.gameObject.activeSelf);
            // The temporary file is removed only when every assert before it passes.
            File.Delete(prefs);
        }

        [Fact]
        public void PoliceCars_BlockCrossLanes_StopForACarAhead_RoadsReopenWhenTheLastIsGone()
        {
            Start();
            Wait(1);
            Click("GamePanel.Privileged");
            var lanes = GameManager.Ins.CurrentCity.enemyLanes;
            var first = Object.FindObjectOfType<PrivilegedVehicle>();
            // Picks a stopped car on the z = 2 lane that is shorter than 6, which excludes a bus
            // (its length is 8).
            var stalled = Cars(false).First(v => v.transform.position.z == 2 && v.bounds.size.x < 6);
            stalled.StopMoving = true;
            // Places the car with its rear edge at x -2, inside the junction, so the police car
            // has something ahead of it.
            stalled.transform.position = new Vector3(-2 + stalled.bounds.extents.x, 0, 2);
            Wait(3);
            Assert.All(lanes, l => Assert.True(l.laneBlocked));
            Assert.DoesNotContain(Cars(false), v => v != stalled && Math.Abs(v.transform.position.x) < 10);
            Assert.Contains(lanes, l => l.blockedCars.Count > 0);
            var z = first.transform.position.z;
            // The police car is expected to wait 7 to 15 units short of the stalled car, then stay
            // at the same z for another second.
            Assert.InRange(stalled.bounds.min.z - z, 7, 15);
            Wait(1);
            Assert.Equal(z, first.transform.position.z);
            Click("GamePanel.Privileged");
            var second = Object.FindObjectsOfType<PrivilegedVehicle>().Single(p => p != first);
            // The stalled car is moved 7 units along z so the second police car can pass.
            stalled.transform.position += new Vector3(0, 0, 7);
            // Runs at most 360 zero-length steps until the second police car passes z 40. All
            // lanes must stay closed while a police car is still on the way.
            for (var t = 0; t < 360 && second.transform.position.z < 40; t++)
            {
                Wait(0);
                Assert.All(lanes, l => Assert.True(l.laneBlocked));
            }
            // UnityEngine.Object converts to false once destroyed, so this asserts that the first
            // police car is gone.
            Assert.False(first);
            Wait(0.5f);
            Assert.True(second.transform.position.z > 55);
            // Once the last police car is past z 55, every cross lane must be open again.
            Assert.All(lanes, l => Assert.False(l.laneBlocked));
            Wait(1.5f);
            Assert.False(second);
        }

        [Fact]
        public void DebugButtons_NextCityMovesOn_ClearWipesSavedDataAndRestartsAtTheFirstCity()
        {
            Start();
            Wait(1);
            Click("GamePanel.NextLvl");
            Wait(6);
            Assert.Equal(1, LevelManager.Chunk);
            Assert.Equal(1, GameManager.Ins.CurrentCity.level);
            Assert.Contains("sound: fanfare", Printed);
            // Moving to the next city takes the camera to z 360; Clear brings it back to -40, as
            // at the first city.
            Assert.Equal(360, Camera.main.transform.position.z, 1);
            Click("GamePanel.Clear");
            Wait(0.1f);
            // Clear deletes the saved level, resets the chunk and city to 0 and shows the start
            // popup.
            Assert.False(PlayerPrefs.HasKey("Level"));
            Assert.Equal(0, LevelManager.Chunk);
            Assert.Equal(0, GameManager.Ins.CurrentCity.level);
            Assert.Equal(-40, Camera.main.transform.position.z, 1);
            Assert.True(GamePanel.Instance.startLevelPopup.gameObject.activeSelf);
        }

        [Fact]
        public void SoundToggle_SwapsIconsSavesAndMutesEverything_UntilSwitchedBackOn()
        {
            Start();
            Wait(1);
            bool Off() => GamePanel.Instance.soundOff.activeSelf && !GamePanel.Instance.soundOn.activeSelf;
            Click("GamePanel.Sound");
            Assert.True(Off());
            Assert.Equal(0, PlayerPrefs.GetInt("SoundsOn"));
            Assert.True(AudioListener.pause);
            var muted = Printed.Length;
            Click("GamePanel.Nitro");
            // Escape restarts the scene (see the Tapjoy test), so the mute has to survive a reload
            // as well as a nitro start.
            Input.PressKey(KeyCode.Escape);
            Wait(1);
            Assert.True(AudioListener.pause);
            Assert.True(Off());
            // Only lines printed after the mute are checked, and none of them may be a sound.
            Assert.DoesNotContain(Printed.Skip(muted), l => l.StartsWith("sound:"));
            Click("GamePanel.Sound");
            Assert.True(GamePanel.Instance.soundOn.activeSelf && !Off());
            Assert.Equal(5, PlayerPrefs.GetInt("SoundsOn"));
            Assert.False(AudioListener.pause);
            Click("GamePanel.Nitro");
            // After sound is switched back on, the next nitro start plays rampage again.
            Assert.Equal("sound: rampage", Printed.Last());
        }

        [Fact]
        public void Reminders_FirstPassedCityRegistersPushOnce_BackgroundSchedulesTwo_ForegroundClears()
        {
            Start();
            Wait(1);
            Click("GamePanel.NextLvl");
            Wait(4);
            // The push registration appears between 5 s and 7 s after the first city is passed.
            // Passing a second city does not print it again.
            Assert.DoesNotContain("PluginManager.RegisterPush", Printed);
            Wait(2);
            Assert.Contains("PluginManager.RegisterPush", Printed);
            Click("GamePanel.NextLvl");
            Wait(11);
            Assert.Equal(2, LevelManager.Ins.Level);
            Assert.Single(Printed, "PluginManager.RegisterPush");
            // Pausing the app schedules two notifications, and coming back to the foreground
            // clears them all.
            Engine.ApplicationPause(true);
            Assert.Equal(2, PluginManager.ScheduledNotifications.Count);
            Engine.ApplicationPause(false);
            Assert.Empty(PluginManager.ScheduledNotifications);
        }

        [Fact]
        public void Ads_ShownEveryNthGameAndEveryNthDeathByRemoteSettings_ReCachedAfter_FailedVideoLogged()
        {
            Start();
            // Interstitials are on, with an ad every 2nd game and every 3rd death.
            PluginManager.SetRemoteParameter("ENABLE_INTERESTITIALS", "true");
            PluginManager.SetRemoteParameter("GAME_GAMES_ADS_COUNTER", "2");
            PluginManager.SetRemoteParameter("GAME_DEAD_ADS_COUNTER", "3");
            int Ads() => Printed.Count(l => l == "PluginManager.ShowCachedAdWithVariant GAME");
            var shown = new List<int>();
            for (var game = 1; game <= 4; game++)
            {
                Wait(3);
                Put(Cars(true).First(), 0);
                Wait(1.2f);
                Assert.True(UI.Instance.gameoverPanel.gameObject.activeSelf);
                shown.Add(Ads());
                if (game == 4)
                {
                    PluginManager.Fill = false;
                }
                // Escape on the game-over panel starts the next game, so two counts are taken per
                // game: after the death and after the restart.
                Input.PressKey(KeyCode.Escape);
                Wait(0.1f);
                shown.Add(Ads());
            }
            // Deaths 1 to 4 give 0, 0, 2, 2 ads, so the third death shows one. Restarts give 0, 1,
            // 2, 3, so restarts 2 and 4 each show one.
            Assert.Equal(new[] { 0, 0, 0, 1, 2, 2, 2, 3 }, shown);
            var lines = Printed.ToList();
            // Each ad shown must be followed on the very next line by a new cache request.
            Assert.All(lines.Select((l, i) => (l, i)).Where(x => x.l == "PluginManager.ShowCachedAdWithVariant GAME"),
                x => Assert.StartsWith("PluginManager.CacheAdWithVariant GAME", lines[x.i + 1]));
            // Fill was turned off before the last restart, so the video request logs the failure
            // event.
            PluginManager.ShowVideoForCoin("GAME");
            Assert.Equal("PluginManager_FailWhileWathchingVideoEvent", Printed.Last());
        }

        [Fact]
        public void Quality_DefaultsByMemory_SavedPerDevice_SwitchesDownAndWraps_SetsFrameRate()
        {
            // The engine is reset and the scene loaded by hand instead of through Start. This lets
            // the memory size and device name be set before the scene builds.
            Engine.Reset();
            SystemInfo.systemMemorySize = 2048;
            SystemInfo.deviceName = "2 GB phone";
            Engine.RegisterScene(GameScene.Name, GameScene.Build);
            Engine.LoadScene(GameScene.Name);
            Wait(0.1f);
            const string key = "QualityDataName_2 GB phone";
            // 2048 MB gives quality 0 and 30 fps, saved under a key that ends with the device
            // name.
            Assert.Equal(0, PlayerPrefs.GetInt(key, -1));
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.Equal(30, Application.targetFrameRate);
            // Switching from 0 wraps down to 3 with 60 fps; switching again goes down to 2.
            Click("QualitySettingsController.SwitchQualityLevel");
            Assert.Equal(3, PlayerPrefs.GetInt(key));
            Assert.Equal(60, Application.targetFrameRate);
            Click("QualitySettingsController.SwitchQualityLevel");
            Assert.Equal(2, PlayerPrefs.GetInt(key));
            Assert.Equal(2, QualitySettings.GetQualityLevel());
        }

        [Fact]
        public void Tapjoy_IsToldOfSceneLoadUnloadAndChange_OnLaunchAndRestart()
        {
            Start();
            Wait(0.5f);
            Input.PressKey(KeyCode.Escape);
            Wait(0.5f);
            // Install is printed once, at launch, not on the restart. The first scene change has
            // an empty old scene name.
            Assert.Equal(new[]
            {
                "Tapjoy ApiBindingAndroid.Install", "Tapjoy OnActiveSceneChanged  -> Game", "Tapjoy OnSceneLoaded Game mode 0",
                "Tapjoy OnSceneUnloaded Game", "Tapjoy OnActiveSceneChanged Game -> Game", "Tapjoy OnSceneLoaded Game mode 0",
            }, Printed.Where(l => l.StartsWith("Tapjoy")));
        }

        [Fact]
        public void CitySign_ShowsTheCityNumberCountingFromOne()
        {
            Start();
            Wait(0.1f);
            // Signs are keyed by the city's zero-based level and show the level plus one.
            var signs = Object.FindObjectsOfType<LevelText>().ToDictionary(s => s.city.level, s => s.level.text);
            Assert.Equal("1", signs[0]);
            Assert.Equal("2", signs[1]);
        }
    }
}
