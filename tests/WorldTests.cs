/*
 * Each test starts the app in AppRun and drives it with text commands ("location", "heading",
 * "wait", "click"). It then reads the scene's singletons (GPS, ARCamera, Map, General,
 * MainNavigation) to check where the world, the cameras, the posts and the map tiles end up. The
 * GPS and map tests follow one flow: the first fix becomes the origin, later fixes move the
 * camera, and after a while the origin is moved to the device's position. The AR camera tests set
 * up fake web cameras, a gyroscope and a heading before WakeArCamera, because the camera script
 * reads them when it wakes.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class WorldTests
    {
        private static GameObject Post(string slug)
        {
            // Returns the first object tagged Post whose name ends with the slug, or null while
            // none has been spawned. Callers poll it inside WaitFor.
            return GameObject.FindGameObjectsWithTag("Post").FirstOrDefault(p => p.name.EndsWith(slug));
        }

        private static float Angle(Quaternion a, Quaternion b)
        {
            // Gives the angle in degrees between two rotations as 2·acos(|dot|). Abs treats q and
            // -q as the same rotation, and Min keeps rounding above 1 from making acos return NaN.
            // For example, identity against a 90° turn about y gives dot ≈ 0.7071, acos = 45°,
            // result 90°.
            return (float)(2.0 * System.Math.Acos(System.Math.Min(1.0, System.Math.Abs(Quaternion.Dot(a, b)))) * 180.0 / System.Math.PI);
        }

        /// <summary>
        /// Wakes the AR camera again (a fresh copy of the scene's object) once the test has given
        /// the device what the script reads when it wakes: web cameras and a gyroscope.
        /// </summary>
        private static ARCamera WakeArCamera(AppRun run)
        {
            GameObject asleep = ARCamera.Instance.gameObject;
            // The original is deactivated first, so the copy is made inactive and only wakes at
            // SetActive(true). By then the fake devices are in place. The old instance also stops
            // updating.
            asleep.SetActive(false);
            Object.Instantiate(asleep).SetActive(true);
            // The wait ends once Instance refers to the copy, which shows the copy's wake-up code
            // has run.
            Assert.True(run.WaitFor(() => ARCamera.Instance.gameObject != asleep));
            return ARCamera.Instance;
        }

        [Fact]
        public void Gps_WaitsForFix_FirstFixIsOrigin_CameraFollows_OriginRebased()
        {
            using AppRun run = new AppRun();
            GPS gps = GPS.Instance;
            Transform camera = General.Instance.CameraTranslateContainer.transform;
            Assert.True(run.WaitForPopup("please enable GPS."));
            run.Do("wait 1");
            // With no fix given, the origin stays at zero even after a second of waiting.
            Assert.Equal(0d, gps.initial_latitude);

            // The arguments are latitude, longitude and altitude. This first fix sets the origin.
            run.Do("location 52.52 13.405 30");
            Assert.True(run.WaitFor(() => gps.initial_latitude != 0));
            Assert.Equal(52.52, gps.initial_latitude, 4);
            Assert.Equal(13.405, gps.initial_longitude, 4);
            run.Do("location 52.5201 13.405 31");
            run.SignUpAndLogIn("gina");
            string slug = run.OtherPost(run.OtherUser("hans"), "here", 52.52, 13.405);
            run.Do("click MainNavigation GetPostsFromServer");
            Assert.True(run.WaitFor(() => Post(slug) != null));
            // The post sits at the origin's latitude, so its z is about 0.
            Assert.Equal(0f, Post(slug).transform.localPosition.z, 1);

            // 0.0001 degrees north of the origin is about 9 units.
            Assert.True(run.WaitFor(() => camera.localPosition.z > 8.5f));
            // At zero decimals 9.03 rounds to 9, so any z from 8.5 to just under 9.5 passes.
            Assert.Equal(9.03f, camera.localPosition.z, 0);
            Assert.StartsWith("Lat:52.5200", run.Find<Text>("GPSDebugTexts/Latitude").text);
            Assert.Equal("Alt:31", run.Find<Text>("GPSDebugTexts/Altitude").text);

            // The origin moves to where the device is; the camera, the post and the map follow.
            Assert.True(run.WaitFor(() => gps.initial_latitude > 52.52005, 12));
            run.Do("wait 0.1");
            Assert.Equal(0f, camera.localPosition.z, 1);
            Assert.Equal(-9.03f, Post(slug).transform.localPosition.z, 0);
            // The map keeps its own origin at 52.52 after this 0.0001° move and shifts its tile
            // container instead. In the map test, a 0.0015° move does bring a new map origin.
            Assert.Equal(52.52, Map.Instance.initial_lat, 4);
            Assert.Equal(-9.03f, Map.Instance.tiles_container.transform.localPosition.z, 0);

            gps.sim_latitude = 10;
            gps.sim_longitude = 20;
            // In sim mode the sim coordinates replace the device fix and show up in the debug
            // texts and in gps.latitude.
            gps.sim_gps = true;
            Assert.True(run.WaitFor(() => run.Find<Text>("GPSDebugTexts/Longitude").text == "Lon:20"));
            Assert.Equal(10d, gps.latitude);
        }

        [Fact]
        public void ArCamera_HeadingTurnsWorld_GyroTurnsCamera_FeedPlaysOnlyWithPostView()
        {
            using AppRun run = new AppRun();
            Devices.AddWebCam("front", true);
            Devices.AddWebCam("rear", false);
            // Gyro and heading are set before the wake because the script reads them when it
            // wakes.
            Devices.SetGyro(Quaternion.Euler(10f, 20f, 30f));
            Devices.SetHeading(90f);
            ARCamera ar = WakeArCamera(run);
            Transform world = ar.WorldContainer.transform;
            WebCamTexture feed = (WebCamTexture)ar.background.texture;
            // Of the two cameras, the feed uses the one added with false, named "rear", not the
            // front one.
            Assert.Equal("rear", feed.deviceName);
            // A heading of 90 turns the world container -90° about y.
            Assert.True(Angle(world.localRotation, Quaternion.Euler(0f, -90f, 0f)) < 0.5f);
            run.Do("wait 0.1");
            // The expected camera rotation is the gyro reading times (0,0,1,0), a 180° turn about
            // z.
            Quaternion turned = Quaternion.Euler(10f, 20f, 30f) * new Quaternion(0, 0, 1, 0);
            Assert.True(Angle(ar.ARCameraObject.transform.localRotation, turned) < 0.5f);

            run.Do("heading 180");
            Assert.True(run.WaitFor(() => Angle(world.localRotation, Quaternion.identity) < 85f, 5));

            // Outside the post viewing view the feed stops within 2 seconds. Opening that view
            // starts it, and going to the Me view stops it again.
            Assert.True(run.WaitFor(() => !feed.isPlaying, 2));
            run.Do("click MainNavigation ToViewPostsView", "wait 0.5");
            Assert.True(feed.isPlaying);
            run.Do("click MainNavigation ToMeView");
            Assert.True(run.WaitFor(() => !feed.isPlaying, 2));

            // RestartCamera and StopCamera switch the feed at once, with no frame needed.
            ar.RestartCamera();
            Assert.True(feed.isPlaying);
            ar.StopCamera();
            Assert.False(feed.isPlaying);
        }

        [Fact]
        public void ArCamera_SimGyro_UsesItsOwnValues_AndLeavesFeedAlone()
        {
            using AppRun run = new AppRun();
            Devices.AddWebCam("rear", false);
            Devices.SetGyro(Quaternion.identity);
            ARCamera ar = WakeArCamera(run);
            WebCamTexture feed = (WebCamTexture)ar.background.texture;
            // In sim gyro mode the sim heading and sim rotation are used instead of the device
            // values. The device heading of 270 sent next therefore leaves compass_heading at 180.
            ar.SetSimGyroModeEnabled();
            ar.sim_compass_heading = 180f;
            ar.sim_gyro_rotation = Quaternion.Euler(0f, 45f, 0f);
            ar.RestartCamera();
            run.Do("heading 270", "wait 1");
            Assert.Equal(180f, ar.compass_heading);
            Quaternion turned = Quaternion.Euler(0f, 45f, 0f) * new Quaternion(0, 0, 1, 0);
            Assert.True(Angle(ar.ARCameraObject.transform.localRotation, turned) < 0.5f);
            // After a second of waiting the feed is still playing in sim mode, and only
            // PauseCamera stops it.
            Assert.True(feed.isPlaying);
            ar.PauseCamera();
            Assert.False(feed.isPlaying);
        }

        [Fact]
        public void ArCamera_WithOnlyAFrontCamera_IsNotReady_AndItsCallsDoNothing()
        {
            using AppRun run = new AppRun();
            Devices.AddWebCam("front", true);
            Devices.SetGyro(Quaternion.identity);
            ARCamera ar = WakeArCamera(run);
            // With only a front camera no feed texture is assigned, and RestartCamera, PauseCamera
            // and StopCamera are then called to show they run without a feed.
            Assert.Null(ar.background.texture);
            ar.RestartCamera();
            ar.PauseCamera();
            ar.StopCamera();
            run.Do("heading 90", "wait 0.5");
            Assert.True(Angle(ar.WorldContainer.transform.localRotation, Quaternion.Euler(0f, -180f, 0f)) < 0.5f);
        }

        [Fact]
        public void MapAndArView_SwitchCamerasAndPosts_MapFetchedAtOriginAndAfterMoving()
        {
            using AppRun run = new AppRun();
            run.Do("location 52.52 13.405 30");
            run.SignUpAndLogIn("mia");
            string slug = run.OtherPost(run.OtherUser("nils"), "near", 52.5201, 13.405);
            run.Do("click MainNavigation GetPostsFromServer");
            Assert.True(run.WaitFor(() => Post(slug) != null));
            Map map = Map.Instance;
            Camera ar_cam = ARCamera.Instance.ARCameraObjectCam;
            MainNavigation navigation = MainNavigation.Instance;

            // Map view turns on the map camera and turns off the AR and background cameras. It
            // makes the map camera the active camera for General and for both canvases, and shows
            // the tiles and the pointer.
            run.Do("click MainNavigation OnMapViewClicked");
            Assert.True(map.MapCameraCam.enabled);
            Assert.False(ar_cam.enabled);
            Assert.False(ARCamera.Instance.background_camera.GetComponent<Camera>().enabled);
            Assert.Same(map.MapCameraCam, General.Instance.ActiveCameraCam);
            Assert.Equal(General.ViewMode.MapMode, General.Instance.view_mode);
            Assert.True(map.tiles_container.activeSelf && map.PointerObject.activeSelf);
            Assert.Same(map.MapCameraCam, navigation.Canvas.worldCamera);
            Assert.Same(map.MapCameraCam, navigation.WorldCanvas.worldCamera);
            // Posts are scaled to 0.025 in map view and to 0.002 in AR view.
            Assert.Equal(0.025f, Post(slug).transform.localScale.x, 4);

            Renderer tile = map.MasterTile.GetComponent<Renderer>();
            // Both conditions are awaited because the tile texture and the map origin come from an
            // asynchronous fetch.
            Assert.True(run.WaitFor(() => tile.material.mainTexture != null && map.initial_lat != 0));
            Assert.Equal(2048, tile.material.mainTexture.width);
            Assert.Equal(52.52, map.initial_lat, 4);
            // The tile container's scale is expected to be 111133 times the zoom-18 scale, and the
            // container sits at the origin.
            Assert.Equal(111133f * map.zoom_scale_18, map.tiles_container.transform.localScale.x, 1);
            Assert.True(map.tiles_container.transform.localPosition.magnitude < 0.1f);

            // Moving 0.0015° north brings a new map origin within 12 seconds, unlike the smaller
            // move in the GPS test.
            run.Do("location 52.5215 13.405 30");
            Assert.True(run.WaitFor(() => map.initial_lat > 52.521, 12));

            run.Do("click MainNavigation OnARViewClicked");
            Assert.True(ar_cam.enabled);
            Assert.False(map.MapCameraCam.enabled);
            Assert.Same(ar_cam, General.Instance.ActiveCameraCam);
            Assert.Equal(General.ViewMode.ArMode, General.Instance.view_mode);
            Assert.False(map.tiles_container.activeSelf || map.PointerObject.activeSelf);
            Assert.Same(ar_cam, navigation.Canvas.worldCamera);
            Assert.Equal(0.002f, Post(slug).transform.localScale.x, 4);
        }

        [Fact]
        public void Map_AtZoom21_IsScaledByItsOwnScale()
        {
            using AppRun run = new AppRun();
            Map map = Map.Instance;
            Transform tiles = map.tiles_container.transform;
            Assert.True(run.WaitFor(() => tiles.localScale.x == 111133f * map.zoom_scale_18));
            // The zoom lives in the map's private _settings field, so it is read by reflection. A
            // renamed field would make GetField return null and this line throw.
            Settings settings = (Settings)typeof(Map).GetField("_settings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map);
            settings.zoom = 21;
            run.Do("click Map ReloadMap");
            // The old scale is awaited to change first, and then the new one is compared with
            // 111133 times the zoom-21 scale.
            Assert.True(run.WaitFor(() => tiles.localScale.x != 111133f * map.zoom_scale_18, 5));
            Assert.Equal(111133f * map.zoom_scale_21, tiles.localScale.x, 2);
        }

        [Fact]
        public void SetImageFromUrl_LoadsUrlOrLocalFile_LeavesContainerOnHttpError()
        {
            using AppRun run = new AppRun();
            GeneralUtilitiesNS.GeneralUtilities utilities = GeneralUtilitiesNS.GeneralUtilities.Instance;
            RawImage image = run.Find<RawImage>("CreatePostView/UserProfilePic");
            string file = System.IO.Path.Combine(Application.dataPath, "SampleImages", "TemplatePostPic.jpg");
            Task<Texture> local = utilities.SetImageFromUrl(file, null, image, false, true);
            Assert.True(run.WaitFor(() => local.IsCompleted));
            // The local sample image gives a texture 8 pixels high.
            Assert.Equal(8, image.texture.height);

            // The missing file makes the server answer with an HTTP error. The image keeps the
            // texture from the first load, so its height is still 8.
            Task<Texture> missing = utilities.SetImageFromUrl(run.server.BaseUrl + "/media/none.png", null, image);
            Assert.True(run.WaitFor(() => missing.IsCompleted));
            Assert.Equal(8, image.texture.height);
        }

        [Fact]
        public void FindChildWithName_SearchesHiddenChildren_LastMatchWins()
        {
            using AppRun run = new AppRun();
            GameObject post = run.Find("Templates/Post");
            GameObject found = GeneralUtilitiesNS.GeneralUtilities.FindChildWithName("Description", post);
            // Several children are named Description. The one found under ContentViewVideo wins,
            // and the search also reaches children that are hidden.
            Assert.Equal("ContentViewVideo", found.transform.parent.name);
            // The root itself matches its own name. A name nobody has gives null.
            Assert.Same(post, GeneralUtilitiesNS.GeneralUtilities.FindChildWithName("Post", post));
            Assert.Null(GeneralUtilitiesNS.GeneralUtilities.FindChildWithName("Nothing", post));
        }

        [Fact]
        public void RendererExtensions_CountTheCornersOnScreen()
        {
            using AppRun run = new AppRun();
            // A new camera sits at the origin and looks along +z, so the panel at z=5 is in front
            // of it.
            Camera camera = new GameObject("TestCamera").AddComponent<Camera>();
            RectTransform rect = new GameObject("Panel").AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(1f, 1f);
            rect.position = new Vector3(0f, 0f, 5f);
            Assert.True(rect.IsFullyVisibleFrom(camera));
            // At x=1.6 the panel is counted as partly on screen, not fully. At x=10 none of it is.
            rect.position = new Vector3(1.6f, 0f, 5f);
            Assert.True(rect.IsVisibleFrom(camera));
            Assert.False(rect.IsFullyVisibleFrom(camera));
            rect.position = new Vector3(10f, 0f, 5f);
            Assert.False(rect.IsVisibleFrom(camera));
        }
    }
}
