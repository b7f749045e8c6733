// The menu's jobs: custom unit creator, arsenal, news, settings and controls, screenshots, icons,
// music and the menu's small parts, played through the game's own classes.
using System;
using System.IO;
using System.Linq;
using FensaRel.Downloader;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static MenuFixtures;

/// <summary>
/// xUnit runs tests of one collection one after another, so these tests never overlap on the static
/// state they share, such as Settings, Controls, PlayerPrefs, NewsPanel.devblogPath and
/// GameManager's statics. xUnit builds a new instance for each test and calls Dispose after it.
/// </summary>
[Collection("Engine")]
public class MenuTests : IDisposable
{
    /// <summary>
    /// Read once, before any test changes the address, so Dispose can put the news address back
    /// after each test.
    /// </summary>
    static readonly string devblog = NewsPanel.devblogPath;

    // The unit creator and the icon generator make units behave as in the editor for the rest of
    // the game (GameManager.SimulateCustomBattleEditor); other tests start without it, with the
    // default keys and settings and the news at their own address.
    public void Dispose()
    {
        Defaults();
        Controls.RestoreDefaults();
        NewsPanel.devblogPath = devblog;
        // The private static field is set through reflection; a static field takes null as its
        // target. If the field is renamed, GetField returns null and this line throws
        // NullReferenceException for every test.
        typeof(GameManager).GetField("simulateEditor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
    }

    // 1. Custom unit creator

    [Fact]
    public void UnitCreator_SavesAUnitWithItsIconsAndLoadsItBackIntoTheForm()
    {
        Fresh();
        CreatorScene s = OpenUnitCreator();
        CustomUnitCreator c = s.creator;
        c.nameInputField.text = "Knight";
        c.descriptionInputField.text = "Sword and shield";
        c.healthInputField.text = "250";
        // List view 0 is the weapon list, and its panel is the one shown at start, so the weapon
        // is picked before the switch is used.
        ClickRow(c.listViews[0], "Sword");
        // Each pair is a switch button index and the row to pick in the list view of the same
        // index, for slots 1 to 4.
        foreach (var pick in new[] { (1, "Shield"), (2, "Helmet"), (3, "Chest"), (4, "Arms") })
        {
            c.equipmentSwitch.buttons[pick.Item1].onClick.Invoke();
            // Exactly one of the five panels may be active after a switch, and it must be the one
            // whose index matches the button.
            Assert.Equal(new[] { pick.Item1 }, Enumerable.Range(0, 5).Where(i => c.panels[i].activeSelf));
            ClickRow(c.listViews[pick.Item1], pick.Item2);
        }
        // A melee weapon after the (modern) start resets the distances; attack is held below follow.
        Assert.Equal(new[] { 2f, 20f, 3f }, new[] { c.attackDistanceSlider.value, c.followDistanceSlider.value, c.attackDistanceSlider.maxValue });
        // Lowering follow to 1.5, below the attack value of 2, pulls attack down to 1.5 as well.
        c.followDistanceSlider.value = 1.5f;
        Assert.Equal(1.5f, c.attackDistanceSlider.value);
        // The preview unit built from the picks carries an AncientWeapon, which the sword brings.
        Assert.NotNull(c.currentUnit.GetComponentInChildren<AncientWeapon>());

        c.saveAsNewButton.onClick.Invoke();

        string dir = GameManager.CustomUnitSavePath;
        // The first unit saved gets index 0, and one PNG icon is written for each team, named with
        // that index.
        Assert.True(IsPng(dir + "CustomUnit_0[Blue].png") && IsPng(dir + "CustomUnit_0[Red].png"));
        CustomUnitCreator.CustomUnitData saved = CustomUnitCreator.LoadAllCustomUnits().Single();
        // The expected ids are those of the rows picked in the fixture's equipment database.
        // Health 250 comes from the typed text, and both distances are 1.5 after the follow slider
        // pulled attack down.
        Assert.Equal(new object[] { "Knight", "Sword and shield", 0, 1, 3, 4, 5, 6, 250f, 1.5f, 1.5f },
            new object[] { saved.name, saved.description, saved.index, saved.data.weaponId, saved.data.shieldId, saved.data.helmetId,
                saved.data.chestPlateId, saved.data.armPlateId, saved.additionalData.health, saved.additionalData.followDistance, saved.additionalData.attackDistance });
        Assert.NotNull(saved.blueIcon);
        Assert.Equal("Saved unit \"Knight\"", s.message.text);
        // After a save the form is cleared: the name goes empty and health returns to 100.
        Assert.Equal(new[] { "", "100" }, new[] { c.nameInputField.text, c.healthInputField.text });

        // The saved unit appears as the only row of the custom unit list. Its load button refills
        // the form, the distances and the preview's equipment.
        CustomUnitItem row = Rows<CustomUnitItem>(c.customUnitsListView).Single();
        Assert.Equal("Knight", row.nameText.text);
        row.loadButton.onClick.Invoke();
        Assert.Equal(new[] { "Knight", "Sword and shield", "250" }, new[] { c.nameInputField.text, c.descriptionInputField.text, c.healthInputField.text });
        Assert.Equal(1.5f, c.attackDistanceSlider.value);
        Assert.Equal(3, c.currentUnit.GetComponent<UnitEquipment>().data.shieldId);
    }

    // Loading a rifle unit (saved outside the demo, which locks the rifle) with the sword picked.
    [Fact]
    public void UnitCreator_ALoadedUnitKeepsItsDistancesAndLaterPicksFollowItsWeapon()
    {
        Fresh();
        // The unit file is written by hand, as the creator would save it, so this test can load a
        // rifle unit that the creator itself cannot pick.
        Directory.CreateDirectory(GameManager.CustomUnitSavePath);
        using (var w = new StreamWriter(GameManager.CustomUnitSavePath + "0.xml"))
            new System.Xml.Serialization.XmlSerializer(typeof(CustomUnitCreator.CustomUnitData)).Serialize(w, new CustomUnitCreator.CustomUnitData
            {
                name = "Gunner",
                data = new UnitEquipment.UnitEquipmentData(2, -1, -1, -1, -1),
                additionalData = new CustomUnitCreator.CustomUnitData.AdditionalData(40, 40, 100),
            });
        CustomUnitCreator c = OpenUnitCreator().creator;
        // The sword is picked first, so loading replaces a melee choice and its 2 and 20
        // distances.
        ClickRow(c.listViews[0], "Sword");
        Rows<CustomUnitItem>(c.customUnitsListView).Single().loadButton.onClick.Invoke();
        // Loading keeps the saved 40 and 40 rather than the sword's distances.
        Assert.Equal(new[] { 40f, 40f }, new[] { c.attackDistanceSlider.value, c.followDistanceSlider.value });
        // A weapon picked after loading sets the distances again, here back to the sword's 2 and
        // 20.
        ClickRow(c.listViews[0], "Sword");
        Assert.Equal(new[] { 2f, 20f }, new[] { c.attackDistanceSlider.value, c.followDistanceSlider.value });
    }

    [Fact]
    public void UnitCreator_SameNameAsksToOverwriteAndTheListDeletesAfterAsking()
    {
        Fresh();
        CreatorScene s = OpenUnitCreator();
        CustomUnitCreator c = s.creator;
        c.nameInputField.text = "Archer";
        // The first save uses the default health of 100.
        c.saveAsNewButton.onClick.Invoke();
        // A health too big for an int fails before the file is opened: the saved unit stays.
        c.nameInputField.text = "Archer";
        c.healthInputField.text = "99999999999";
        c.saveAsNewButton.onClick.Invoke();
        Assert.Throws<OverflowException>(() => s.question.button1.onClick.Invoke());
        // The file on disk still holds health 100 after the failed overwrite.
        Assert.Equal(100f, CustomUnitCreator.LoadAllCustomUnits().Single().additionalData.health);
        c.nameInputField.text = "Archer";
        c.healthInputField.text = "40";
        // A valid health of 40 under the same name asks again. Confirming writes 40 over the old
        // unit, so there is still one unit, and the question closes.
        c.saveAsNewButton.onClick.Invoke();
        Assert.True(s.question.gameObject.activeSelf);
        s.question.button1.onClick.Invoke();
        Assert.False(s.question.gameObject.activeSelf);
        Assert.Equal(40f, CustomUnitCreator.LoadAllCustomUnits().Single().additionalData.health);
        Engine.RunFrame();

        // Declining the delete question with button2 keeps the unit. Only XML files are counted
        // here, because the icon PNGs stay in the folder too.
        Rows<CustomUnitItem>(c.customUnitsListView).Single().deleteButton.onClick.Invoke();
        s.question.button2.onClick.Invoke();
        Assert.Single(Directory.GetFiles(GameManager.CustomUnitSavePath, "*.xml"));
        // A confirmed delete removes every file in the folder, icons included, and after one frame
        // the list has no rows.
        Rows<CustomUnitItem>(c.customUnitsListView).Single().deleteButton.onClick.Invoke();
        s.question.button1.onClick.Invoke();
        Engine.RunFrame();
        Assert.Empty(Directory.GetFiles(GameManager.CustomUnitSavePath));
        Assert.Empty(Rows<CustomUnitItem>(c.customUnitsListView));
    }

    [Fact]
    public void UnitCreator_AnEmptyNameOnlyAsksForAName()
    {
        Fresh();
        CreatorScene s = OpenUnitCreator();
        s.creator.saveAsNewButton.onClick.Invoke();
        Assert.Equal("Please enter a unit name to save the current unit!", s.message.text);
        // Passes both when the save folder was never created and when it exists but is empty.
        Assert.False(Directory.Exists(GameManager.CustomUnitSavePath) && Directory.GetFiles(GameManager.CustomUnitSavePath).Any());
    }

    /// <summary>
    /// Values above 500 drop to 500, values below 1 rise to 1, and empty text becomes the default
    /// 100.
    /// </summary>
    [Theory]
    [InlineData("900", "500")]
    [InlineData("0", "1")]
    [InlineData("", "100")]
    public void UnitCreator_HealthIsClampedWhenEditingEnds(string typed, string shown)
    {
        Fresh();
        InputField health = OpenUnitCreator().creator.healthInputField;
        health.text = typed;
        // Setting text from code does not raise onEndEdit, so the test invokes it by hand with the
        // current text.
        health.onEndEdit.Invoke(health.text);
        Assert.Equal(shown, health.text);
    }

    [Fact]
    public void UnitCreator_ALockedDemoItemCannotBeChosen()
    {
        Fresh();
        CustomUnitCreator c = OpenUnitCreator().creator;
        ClickRow(c.listViews[0], "Rifle");
        // Clicking the locked rifle row leaves the weapon list's selection at item id -1.
        Assert.Equal(-1, ((EquipmentPanel.EquipmentPanelItemData)c.listViews[0].SelectedItemData).item.id);
    }

    [Fact]
    public void SavedCustomUnitsBecomeUnitsOfTheDatabaseAtStartUp()
    {
        Fresh();
        CustomUnitCreator c = OpenUnitCreator().creator;
        // Only names are set, so both units are saved with the creator's default equipment.
        foreach (string name in new[] { "Knight", "Gunner" })
        {
            c.nameInputField.text = name;
            c.saveAsNewButton.onClick.Invoke();
        }

        // After an engine reset, starting the game reads the saved files back. Custom units get
        // ids from 10000 upward in save order: Knight first, then Gunner.
        Engine.Reset();
        StartGame();
        UnitDatabase.UD_Unit[] units = GameManager.unitDatabase.customUnits.OrderBy(u => u.id).ToArray();
        Assert.Equal(new[] { 10000, 10001 }, units.Select(u => u.id));
        Assert.Equal(new[] { "Knight", "Gunner" }, units.Select(u => u.name));
        // Every custom unit is built on the same prefab and carries its saved data and blue icon.
        Assert.True(units.All(u => u.isCustomUnit && u.customUnitData != null && u.blueIcon != null && u.prefab.name == "Character_CustomUnit_AncientAI"));
    }

    // 4. Settings and controls

    [Theory]
    [InlineData("increaseSiegeRangeKey")]
    [InlineData("decreaseSiegeRangeKey")]
    [InlineData("stabAttackKey")]
    public void Controls_AnIncompleteSavedSetIsResetToTheDefaultsAndSaved(string missing)
    {
        Fresh();
        Controls.RestoreDefaults();
        // J is set before saving, so the saved set differs from the defaults and the reset can be
        // seen.
        Controls.jumpKey = KeyCode.J;
        // Every public static field of Controls is written to PlayerPrefs under its own name,
        // except the one the theory leaves out.
        foreach (var field in typeof(Controls).GetFields().Where(f => f.Name != missing))
            PlayerPrefs.SetInt(field.Name, (int)field.GetValue(null));

        // Loading a set with a key missing resets all keys to their defaults and saves them again.
        // So jump goes back to Space in memory and in PlayerPrefs, and the missing key is written.
        Controls.LoadControls();

        Assert.Equal(KeyCode.Space, Controls.jumpKey);
        Assert.Equal((int)KeyCode.Space, PlayerPrefs.GetInt("jumpKey"));
        Assert.True(PlayerPrefs.HasKey(missing));
    }

    [Fact]
    public void CameraImageEffects_FollowTheSettingsAndTheMainMenuAppliesThemAgain()
    {
        Fresh();
        SceneManager.Open("MainMenu");
        // The light exists before the effects start, so SunShafts can take this object's transform
        // as its sun.
        GameObject sun = new GameObject("Directional Light");
        // Bloom is turned off before the component is added, so the starting state is read from
        // this setting.
        Settings.bloom = false;
        GameObject cam = new GameObject("Main Camera");
        foreach (Type t in new[] { typeof(UnityStandardAssets.ImageEffects.Bloom), typeof(UnityStandardAssets.ImageEffects.CameraMotionBlur), typeof(UnityStandardAssets.ImageEffects.SunShafts) })
            cam.AddComponent(t);
        // The clone is made before the camera gets CameraImageEffects, so the child receives its
        // own component rather than a copy of the parent's. The child's motion blur ends up
        // disabled while the parent's stays on.
        GameObject child = UnityEngine.Object.Instantiate(cam, cam.transform);
        child.AddComponent<CameraImageEffects>();
        cam.AddComponent<CameraImageEffects>();

        Assert.False(cam.GetComponent<UnityStandardAssets.ImageEffects.Bloom>().enabled);
        Assert.True(cam.GetComponent<UnityStandardAssets.ImageEffects.CameraMotionBlur>().enabled);
        Assert.False(child.GetComponent<UnityStandardAssets.ImageEffects.CameraMotionBlur>().enabled);
        Assert.Same(sun.transform, cam.GetComponent<UnityStandardAssets.ImageEffects.SunShafts>().sunTransform);

        // Within 0.15 s of game time in the main menu, the component picks up the changed bloom
        // and sun shaft settings.
        Settings.bloom = true;
        Settings.sunShafts = false;
        RunUntil(() => Time.time > 0.15f);
        Assert.True(cam.GetComponent<UnityStandardAssets.ImageEffects.Bloom>().enabled);
        Assert.False(cam.GetComponent<UnityStandardAssets.ImageEffects.SunShafts>().enabled);
    }

    [Fact]
    public void CameraImageEffects_NightBlendsTheBloomOfTheDayAndNightCameras()
    {
        Fresh();
        // Two camera setting prefabs are registered in Resources: the day camera with bloom 1 and
        // the night camera with bloom 3.
        foreach (var cam in new[] { ("Main Camera", 1f), ("NightCamera", 3f) })
            Resources.Add("Prefabs/CameraSettings/" + cam.Item1, Asset(() =>
            {
                var go = new GameObject(cam.Item1);
                go.AddComponent<UnityStandardAssets.ImageEffects.Bloom>().bloomIntensity = cam.Item2;
                return go;
            }));
        GameObject camera = new GameObject("Camera");
        camera.AddComponent<UnityStandardAssets.ImageEffects.Bloom>();
        CameraImageEffects effects = camera.AddComponent<CameraImageEffects>();
        // At 0.5 the bloom lies halfway between the two: 1 + (3 − 1) × 0.5 = 2, checked to three
        // decimals.
        effects.AdjustSettings(0.5f);
        Assert.Equal(2f, camera.GetComponent<UnityStandardAssets.ImageEffects.Bloom>().bloomIntensity, 3);
    }

    [Fact]
    public void DespawnTimesComeFromTheDespawnSpeedSettingAtStartUp()
    {
        Fresh();
        Settings.despawnSpeed = DespawnData.DespawnSpeed.Very_Fast;
        StartGame();
        // Very_Fast gives units 10 to 20 and blood 5 to 10.
        Assert.Equal(new[] { 10f, 20f, 5f, 10f }, new[] { DespawnData.minUnitTime, DespawnData.maxUnitTime, DespawnData.minBloodTime, DespawnData.maxBloodTime });
    }

    // 3. News

    static NewsPanel NewsScene(string url, out GameModeSelectionPanel modes)
    {
        NewsPanel.devblogPath = url;
        GameObject canvas = Ui("Canvas");
        // The canvas stays inactive while the fields are wired, so the panel's start-up code runs
        // only after every reference is set.
        canvas.SetActive(false);
        modes = Ui<GameModeSelectionPanel>("GameModeSelection", canvas.transform);
        NewsPanel news = Ui<NewsPanel>("News", canvas.transform);
        news.errorText = Ui<Text>("Error", news.transform);
        news.progressBarBackground = Ui("ProgressBackground", news.transform);
        news.progressBar = Ui<Image>("Progress", news.progressBarBackground.transform);
        news.gmsp = modes;
        // The bar starts empty, so a full bar later shows that a download finished.
        news.progressBar.fillAmount = 0;
        canvas.SetActive(true);
        return news;
    }

    // The finished page is not kept, so each opening fetches it whole.
    [Fact]
    public void News_EachOpeningDownloadsTheDevblogPageFillingTheBar()
    {
        // temp.txt in the test folder is the panel's partial download. The page is done once the
        // bar is full and that file is gone.
        string temp = Path.Combine(Fresh(), "temp.txt");
        using (var server = new PageServer("<html><a href=\"post-1\">First post</a></html>"))
        {
            NewsPanel news = NewsScene(server.Url, out _);
            Assert.True(news.progressBarBackground.activeSelf);
            Assert.False(news.errorText.gameObject.activeSelf);
            Assert.True(RunUntil(() => news.progressBar.fillAmount == 1f && !File.Exists(temp)));
            // The first Show hides the panel and the second opens it again, and that opening
            // requests the page again from byte 0.
            news.Show();
            news.Show();
            // Two requests in total are counted: the one at start and the one after reopening.
            Assert.True(RunUntil(() => server.ranges.Count == 2 && !File.Exists(temp)));
            Assert.Equal(new[] { "bytes=0-", "bytes=0-" }, server.ranges);
        }
    }

    // A server that ignores the range sends the whole page (200), which replaces the earlier part.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void News_AnEarlierPartOfThePageIsResumedWithARangeRequest(bool whole)
    {
        string temp = Path.Combine(Fresh(), "temp.txt");
        using (var server = new PageServer("<html>" + new string('x', 10000) + "</html>", whole: whole))
        {
            // A partial file of the first 4000 bytes is left in place, so the panel asks for the
            // rest from byte 4000 in one request, with or without a server that honours the range.
            File.WriteAllBytes(temp, server.page.Take(4000).ToArray());
            NewsPanel news = NewsScene(server.Url, out _);
            Assert.True(RunUntil(() => news.progressBar.fillAmount == 1f && !File.Exists(temp)));
            Assert.Equal(new[] { "bytes=4000-" }, server.ranges);
        }
    }

    // Each chunk's speed counts the time that chunk took; once the server is gone, auto-resume
    // reports the failure once instead of retrying at once without end.
    [Fact]
    public void News_DownloadTimesEachChunkAndStopsResumingWhenTheServerIsGone()
    {
        string file = Path.Combine(Fresh(), "direct.txt"), url;
        // This downloader is used directly, without the panel, so its events can be watched.
        var download = new FileDownload(true);
        var clock = System.Diagnostics.Stopwatch.StartNew();
        double last = -1, longest = 0, timed = 0;     // the longest wait between chunks and its chunk's time
        // Counting starts at 4000, the bytes already in the file, so the first chunk's size is
        // right.
        long received = 4000;
        int errors = 0;
        download.DownloadProgressChanged += (o, e) =>
        {
            double now = clock.Elapsed.TotalSeconds;
            // Dividing this chunk's bytes by the reported speed gives the time the speed is based
            // on. Recording it only for the longest gap between events lets it be compared with
            // the wall time of that chunk.
            if (last >= 0 && now - last > longest) { longest = now - last; timed = (e.bytesReceived - received) / e.currentSpeed; }
            last = now;
            received = e.bytesReceived;
        };
        // A second error throws, so a download that retries straight after failing makes this test
        // fail.
        download.DownloadError += (o, e) => { if (++errors > 1) throw new InvalidOperationException("retried at once"); };
        // The server pauses 500 ms, which makes the gaps between chunks long enough to measure.
        using (var server = new PageServer(new string('x', 10000)) { pauseMs = 500 })
        {
            url = server.Url;
            File.WriteAllBytes(file, server.page.Take(4000).ToArray());
            // The asserts that follow read the results straight after this call, without waiting.
            download.DownloadFile(url, file);
            Assert.Equal(new[] { "bytes=4000-" }, server.ranges);
        }
        // All 10000 bytes of the page arrived.
        Assert.Equal(10000, received);
        // The time derived from the speed must exceed half the longest gap. A speed averaged over
        // more than that chunk's own time would give a much shorter time.
        Assert.True(timed > longest / 2, timed + " s for a chunk that took " + longest + " s");
        // The server is disposed by now, so this call fails, and exactly one error is reported.
        download.DownloadFile(url, file);
        Assert.Equal(1, errors);
    }

    [Fact]
    public void News_AServerErrorIsReportedAndLeavesTheBarEmpty()
    {
        string dir = Fresh();
        // The server answers with status 500 and an empty body.
        using (var server = new PageServer("", 500))
        {
            NewsPanel news = NewsScene(server.Url, out _);
            var download = new FileDownload();
            DownloadErrorEventArgs error = null;
            download.DownloadError += (o, e) => error = e;
            download.DownloadFile(server.Url, Path.Combine(dir, "direct.txt"));
            Assert.Equal(500, HttpStatusCodeOf(error));
            // Two requests reach the server: the panel's own and the direct download's.
            Assert.True(RunUntil(() => server.ranges.Count == 2));
            Engine.RunFrame();
            // After the failure the bar stays at 0.
            Assert.Equal(0f, news.progressBar.fillAmount);
        }
    }

    /// <summary>
    /// Reads the status from the HTTP response carried by the error. It only works when the
    /// exception has a response of type HttpWebResponse.
    /// </summary>
    static int HttpStatusCodeOf(DownloadErrorEventArgs e) { return (int)((System.Net.HttpWebResponse)e.exception.Response).StatusCode; }

    [Fact]
    public void News_WithoutNetworkShowsTheErrorTextAndDownloadsNothing()
    {
        Fresh();
        using (var server = new PageServer("page"))
        {
            // Reachability is set before the panel activates, so its first check already sees no
            // network.
            Application.internetReachability = NetworkReachability.NotReachable;
            NewsPanel news = NewsScene(server.Url, out _);
            Engine.RunFrame();
            Assert.True(news.errorText.gameObject.activeSelf);
            Assert.False(news.progressBarBackground.activeSelf);
            // No request reached the server.
            Assert.Empty(server.ranges);
        }
    }

    [Fact]
    public void News_ShowTogglesThePanelAndHidesTheGameModes()
    {
        Fresh();
        Application.internetReachability = NetworkReachability.NotReachable;
        // Nothing is fetched without network, so the address here is never contacted.
        NewsPanel news = NewsScene("http://127.0.0.1:9/devblog/", out GameModeSelectionPanel modes);
        // The panel starts shown. Show flips it, and the game mode panel always takes the opposite
        // state.
        news.Show();
        Assert.False(news.gameObject.activeSelf);
        Assert.True(modes.gameObject.activeSelf);
        news.Show();
        Assert.True(news.gameObject.activeSelf);
        Assert.False(modes.gameObject.activeSelf);
    }

    // 5. Screenshots

    [Fact]
    public void Screenshot_F12AndCaptureScreenshotWritePngFiles()
    {
        Fresh();
        // The screenshots are written into the temporary folder this helper provides.
        InTempDirectory(dir =>
        {
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            var hidden = new GameObject("Hud");
            ScreenshotController shots = new GameObject("Screenshots").AddComponent<ScreenshotController>();
            // F12 is held for exactly one frame.
            Input.SetKey(KeyCode.F12, true);
            Engine.RunFrame();
            Input.SetKey(KeyCode.F12, false);
            RunUntil(() => Directory.GetFiles(dir, "*.png").Length == 1, 2);
            // The single screenshot matches the Screenshot_ prefix and is a real PNG. It is
            // deleted so the next shot can be counted alone.
            string first = Directory.GetFiles(dir, "Screenshot_*.png").Single();
            Assert.True(IsPng(first));
            File.Delete(first);

            // While the shot is pending, the given object is hidden and the camera renders only
            // the listed layers.
            shots.CaptureScreenshot(true, hidden);
            Assert.False(hidden.activeSelf);
            Assert.Equal(Camera.main.cullingMask, LayerMask.GetMask("Character_ArmatureCollider", "Character_MovementCollider", "Weapon_HelpCollider", "Shield_Layer", "ProjectileCollider", "Armor"));
            // Nothing is restored before the shot is written.
            Assert.True(RunUntil(() => hidden.activeSelf, 2));
            Assert.Single(Directory.GetFiles(dir, "Screenshot_*.png"));
            // Once the shot is written, the mask is back to -1, which in Unity means every layer,
            // and the cursor is visible.
            Assert.Equal(-1, Camera.main.cullingMask);
            Assert.True(Cursor.visible);
        });
    }

    // 2. Arsenal

    [Fact]
    public void Arsenal_StepsThroughTheEquipmentWithItsStatsAndBars()
    {
        Fresh();
        EquipmentDatabaseAsset();
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        GameObject canvas = Ui("Canvas");
        // The canvas stays inactive while the Arsenal's references are wired, so it starts with
        // them all set.
        canvas.SetActive(false);
        Arsenal arsenal = Ui<Arsenal>("Arsenal", canvas.transform);
        arsenal.objectPanel = Ui("ObjectPanel", canvas.transform).transform;
        arsenal.nameText = Ui<Text>("Name", arsenal.objectPanel);
        arsenal.descriptionText = Ui<Text>("Description", arsenal.objectPanel);
        arsenal.amountText = Ui<Text>("Amount", canvas.transform);
        arsenal.previousButton = LabelledButton("Previous", canvas.transform);
        arsenal.nextButton = LabelledButton("Next", canvas.transform);
        canvas.SetActive(true);
        Engine.RunFrame();

        // The database holds six items and the Sword comes first. An item with no description
        // shows the italic placeholder.
        Assert.Equal(new[] { "Sword", "1/6", "<i>NO DESCRIPTION</i>" }, new[] { arsenal.nameText.text, arsenal.amountText.text, arsenal.descriptionText.text });
        // The sword has a single stat bar at 0.5. The bar's fill anchor equals its progress, so
        // the fill covers half the bar.
        Assert.Equal(new[] { 0.5f }, arsenal.objectPanel.GetComponentsInChildren<UI_Progressbar>().Select(b => b.Progress));
        Assert.Equal(0.5f, arsenal.objectPanel.GetComponentInChildren<UI_Progressbar>().fill.GetComponent<RectTransform>().anchorMax.x);
        Assert.Contains("Allow Shield", arsenal.objectPanel.GetComponentsInChildren<Text>().Select(t => t.text));
        // The panel's height is checked after 2 s of game time, by which point it has settled at
        // 376.
        RunUntil(() => Time.time > 2f);
        Assert.Equal(376f, arsenal.objectPanel.GetComponent<RectTransform>().sizeDelta.y, 0);

        Quaternion before = arsenal.currentObject.transform.rotation;
        // Holding the left mouse button while Mouse X moves turns the shown model for that frame.
        Input.SetKey(KeyCode.Mouse0, true);
        Input.SetAxis("Mouse X", 1f);
        Engine.RunFrame();
        Input.SetKey(KeyCode.Mouse0, false);
        Input.SetAxis("Mouse X", 0f);
        Assert.NotEqual(before, arsenal.currentObject.transform.rotation);

        // The Rifle, second in the list, has two bars (0.16 and 0.5 after rounding) and shows its
        // 5.56mm text. Its ModernWeapon is disabled on the preview.
        arsenal.nextButton.onClick.Invoke();
        Engine.RunFrame();
        Assert.Equal("Rifle", arsenal.nameText.text);
        Assert.Equal(new[] { 0.16f, 0.5f }, arsenal.objectPanel.GetComponentsInChildren<UI_Progressbar>().Select(b => (float)Math.Round(b.Progress, 2)));
        Assert.Contains("5.56mm", arsenal.objectPanel.GetComponentsInChildren<Text>().Select(t => t.text));
        Assert.False(arsenal.currentObject.GetComponent<ModernWeapon>().enabled);

        // Going back twice from the second item wraps past the first to the last: 2, then 1, then
        // 6, which is Arms with no bars.
        arsenal.previousButton.onClick.Invoke();
        arsenal.previousButton.onClick.Invoke();
        Engine.RunFrame();
        Assert.Equal(new[] { "Arms", "6/6" }, new[] { arsenal.nameText.text, arsenal.amountText.text });
        Assert.Empty(arsenal.objectPanel.GetComponentsInChildren<UI_Progressbar>());
    }

    [Fact]
    public void Progressbar_ClampsItsFillToTheBar()
    {
        Fresh();
        UI_Progressbar bar = UI_Progressbar.Create(new Vector2(200, 20), new Color(0, 0, 0, 1), Color.white);
        // A progress above 1 is clamped, so the fill never reaches past the bar's right edge.
        bar.Progress = 1.6f;
        Assert.Equal(1f, bar.fill.GetComponent<RectTransform>().anchorMax.x);
        Assert.Equal(new Vector2(200, 20), bar.GetComponent<RectTransform>().rect.size);
    }

    // 7. Music

    static AudioClip Clip(string name) { return AudioClip.Create(name, 44100 * 60, 1, 44100, false); }

    [Fact]
    public void AmbientMusic_PlaysRandomClipsSkipsWithF11AndKeepsFixedSceneMusic()
    {
        Fresh();
        SceneManager.Open("MainMenu");
        AudioClip a = Clip("A"), b = Clip("B"), arena = Clip("Arena");
        GameObject go = new GameObject("Music");
        // The object stays inactive until the clips and scene music are set, so the component
        // starts with both.
        go.SetActive(false);
        AmbientMusic music = go.AddComponent<AmbientMusic>();
        music.audioClips = new[] { a, b };
        music.fixedSceneMusic = new[]
        {
            new AmbientMusic.FixedSceneMusic { sceneName = "GladiatorArena", clip = arena },
            new AmbientMusic.FixedSceneMusic { sceneName = "Silent", clip = null },
        };
        go.SetActive(true);
        AudioSource source = go.GetComponent<AudioSource>();
        Engine.RunFrame();
        Assert.True(source.isPlaying);
        AudioClip first = source.clip;
        Assert.Contains(first, new[] { a, b });

        // A random pick may repeat the same clip, so F11 is pressed up to 30 times, one frame down
        // and one frame up, until the clip changes.
        for (int i = 0; i < 30 && source.clip == first; i++)
        {
            Input.SetKey(KeyCode.F11, true);
            Engine.RunFrame();
            Input.SetKey(KeyCode.F11, false);
            Engine.RunFrame();
        }
        Assert.NotEqual(first, source.clip);

        // A scene listed in fixedSceneMusic plays its own clip, and a listed scene whose clip is
        // null stops the music.
        SceneManager.Open("GladiatorArena");
        Assert.Same(arena, source.clip);
        Assert.True(source.isPlaying);
        SceneManager.Open("Silent");
        Assert.False(source.isPlaying);
    }

    [Fact]
    public void AmbientMusic_NoClipStartsWhileMusicIsOff()
    {
        Fresh();
        SceneManager.Open("MainMenu");
        GameObject go = new GameObject("Music");
        go.SetActive(false);
        AmbientMusic music = go.AddComponent<AmbientMusic>();
        music.audioClips = new[] { Clip("A") };
        music.fixedSceneMusic = new AmbientMusic.FixedSceneMusic[0];
        go.SetActive(true);
        // Music is switched off after activation but before the first frame, so nothing starts on
        // that frame or on the F11 press.
        Settings.music = false;
        Engine.RunFrame();
        Input.SetKey(KeyCode.F11, true);
        Engine.RunFrame();
        Input.SetKey(KeyCode.F11, false);
        Assert.False(go.GetComponent<AudioSource>().isPlaying);
    }

    // 6. Icons

    [Fact]
    public void IconGenerator_RendersEveryUnitOfTheDatabaseForBothTeams()
    {
        Fresh();
        EquipmentDatabaseAsset();
        var units = ScriptableObject.CreateInstance<UnitDatabase>();
        // Three units with ids 1 to 3. The third has no prefab and is named NoPrefab.
        units.units = new[] { "Knight", "Archer", null }.Select((n, i) => new UnitDatabase.UD_Unit
        {
            id = i + 1,
            name = n ?? "NoPrefab",
            prefab = n == null ? null : Asset(() => Character("Character_" + n + "_Ally", true)),
        }).ToArray();
        Resources.Add("CustomAssets/UnitDatabase", units);
        InTempDirectory(dir =>
        {
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            IconGenerator icons = new GameObject("IconGenerator").AddComponent<IconGenerator>();
            icons.captureAllUnitScreenshots = true;
            icons.iconRenderTexture = new RenderTexture(512, 512, 24);
            string folder = Path.Combine(dir, "D:", "Desktop", "Icons");
            // Four icons are expected: two prefab units for two teams. The unit without a prefab
            // adds none.
            Assert.True(RunUntil(() => Directory.Exists(folder) && Directory.GetFiles(folder).Length == 4, 20));
            // Every unit spawned to take the pictures is removed afterwards.
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<Unit>().Length == 0, 5));
            // Each unit's enemy icon swaps Ally for Enemy in the prefab name and ends in _Red, and
            // each ally icon ends in _Blue.
            Assert.Equal(new[] { "Character_Archer_Ally_Blue.png", "Character_Archer_Enemy_Red.png", "Character_Knight_Ally_Blue.png", "Character_Knight_Enemy_Red.png" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            Assert.True(Directory.GetFiles(folder).All(IsPng));
        });
    }

    // 8. The menu's small parts

    static UI_Flyout Flyout(string name, Transform parent, Vector2 hidden, bool shown)
    {
        // The open button sits beside the flyout and the close button inside it. The flyout starts
        // at its default position when shown and at its hidden one otherwise.
        UI_Flyout f = Ui<UI_Flyout>(name, parent);
        f.hiddenPosition = hidden;
        f.GetComponent<RectTransform>().anchoredPosition = shown ? f.defaultPosition : hidden;
        f.flyOutButton = LabelledButton("Open", parent);
        f.flyInButton = LabelledButton("Close", f.transform);
        return f;
    }

    /// <summary>
    /// Unity's Vector2 == allows a tiny float difference, so a finished slide counts as arrived.
    /// </summary>
    static bool At(UI_Flyout f, Vector2 p) { return f.GetComponent<RectTransform>().anchoredPosition == p; }

    [Fact]
    public void ZombieModeButton_FliesItsPanelInAndTheOthersOut()
    {
        Fresh();
        GameObject canvas = Ui("Canvas");
        canvas.SetActive(false);
        // The zombie panel starts hidden at −800. The battles panel starts shown and hides at 800.
        UI_Flyout zombies = Flyout("ZombieMode", canvas.transform, new Vector2(-800, 0), false);
        UI_Flyout battles = Flyout("CustomBattles", canvas.transform, new Vector2(800, 0), true);
        // Anchored at the top, the panel's local y is not its anchored y; the other has no close button.
        zombies.GetComponent<RectTransform>().anchorMin = zombies.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 1);
        battles.flyInButton = null;
        Button open = Ui<Button>("ZombieModeButton", canvas.transform);
        ZombieModeButton zb = open.gameObject.AddComponent<ZombieModeButton>();
        zb.panel = zombies;
        zb.otherFlyouts = new[] { battles };
        canvas.SetActive(true);
        Engine.RunFrame();

        // The click slides the zombie panel to zero and the other flyout out to its hidden spot.
        // Each panel then shows only the button that moves it back.
        open.onClick.Invoke();
        Assert.True(RunUntil(() => At(zombies, Vector2.zero) && At(battles, new Vector2(800, 0)), 5));
        Assert.False(zombies.flyOutButton.gameObject.activeSelf);
        Assert.True(zombies.flyInButton.gameObject.activeSelf);
        Assert.True(battles.flyOutButton.gameObject.activeSelf);

        // A slide started later stops the one under way; the close button flies the panel out.
        zombies.flyIn();
        zombies.flyInButton.onClick.Invoke();
        Assert.True(RunUntil(() => At(zombies, new Vector2(-800, 0)), 5));
        RunUntil(() => Time.time > 3f);
        Assert.True(At(zombies, new Vector2(-800, 0)));
    }

    [Fact]
    public void TextTooltip_ShowsTheSharedTooltipBesideItsTargetWhileThePointerIsOver()
    {
        Fresh();
        GameObject canvas = Ui("Canvas");
        canvas.SetActive(false);
        canvas.AddComponent<Canvas>();
        Tooltip tip = Ui<Tooltip>("Tooltip", canvas.transform);
        tip.gameObject.AddComponent<Image>();
        tip.childText = Ui<Text>("Text", tip.transform);
        RectTransform target = Ui("Save", canvas.transform).GetComponent<RectTransform>();
        // The target is 160 by 60, centred at (100, 50).
        target.sizeDelta = new Vector2(160, 60);
        target.localPosition = new Vector3(100, 50, 0);
        TextTooltip text = target.gameObject.AddComponent<TextTooltip>();
        text.text = "Saves the unit";
        text.position = TextTooltip.TooltipPosition.Top;
        // The input module is driven by the fixture's PointAt, which moves the pointer on or off a
        // target.
        var input = new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
        input.gameObject.AddComponent<UnityEngine.EventSystems.EventSystem>();
        canvas.SetActive(true);
        Engine.RunFrame();

        input.PointAt(target.gameObject);
        Engine.RunFrame();
        Assert.Equal("Saves the unit", tip.childText.text);
        RectTransform rt = tip.GetComponent<RectTransform>();
        // The tooltip takes the target's width of 160 and the text's preferred height.
        Assert.Equal(new Vector2(160, tip.childText.preferredHeight), rt.sizeDelta);
        // With Top, it sits above the target: y = 50 + 30 (half the target's height) + half the
        // tooltip's own height.
        Assert.Equal(new Vector3(100, 50 + 30 + rt.sizeDelta.y / 2, 0), rt.localPosition);

        // When the pointer leaves, the text is hidden and the shared image fades to alpha 0.
        input.PointAt(null);
        Assert.False(tip.childText.gameObject.activeSelf);
        Assert.Equal(0f, tip.GetComponent<Image>().color.a);
    }

    [Fact]
    public void DemoLock_ButtonsAndDropdownOptionsStayLockedInTheDemo()
    {
        Fresh();
        Button button = Ui<Button>("ZombieMode", null);
        button.gameObject.AddComponent<DemoButton>();
        bool clicked = false;
        button.onClick.AddListener(() => clicked = true);
        // The click is swallowed, so the listener never runs, and a DemoLocked child with the lock
        // tooltip is added to the button.
        button.OnPointerClick(null);
        Assert.False(clicked);
        Assert.Equal("This is locked in the demo version!", button.transform.Find("DemoLocked").GetComponent<TextTooltip>().text);

        GameObject go = Ui("Map");
        go.SetActive(false);
        Dropdown dropdown = go.AddComponent<Dropdown>();
        dropdown.options = new[] { "Small", "Medium", "Large" }.Select(t => new Dropdown.OptionData(t)).ToList();
        // The template follows the layout Unity's Dropdown needs: Template, Viewport, Content and
        // an Item with a Toggle and an Item Label.
        GameObject template = Ui("Template", go.transform);
        template.SetActive(false);
        GameObject item = Ui("Item", Ui("Content", Ui("Viewport", template.transform).transform).transform);
        item.AddComponent<Toggle>();
        Ui<Text>("Item Label", item.transform);
        dropdown.template = template.GetComponent<RectTransform>();
        // Index 2 is the third option. Index 9 is past the three options and does not stop the
        // list from opening.
        go.AddComponent<DropdownLockInBeta>().optionsToDeactivate = new[] { 2, 9 };
        go.SetActive(true);
        // The list is opened twice to show that the lock is applied again each time the list is
        // rebuilt.
        for (int open = 0; open < 2; open++)
        {
            dropdown.OnPointerClick(null);
            Engine.RunFrame();
            Transform content = go.transform.Find("Dropdown List").Find("Viewport").Find("Content");
            // The rows for the three options are children 1 to 3 of Content. The third is not
            // interactable and carries a DemoLocked marker.
            Assert.Equal(new[] { true, true, false }, Enumerable.Range(1, 3).Select(i => content.GetChild(i).GetComponent<Toggle>().interactable));
            Assert.NotNull(content.GetChild(3).Find("DemoLocked"));
            // Clicking the first option closes the list before the next opening.
            content.GetChild(1).GetComponent<Toggle>().OnPointerClick(null);
            Engine.RunFrame();
        }
    }

    [Fact]
    public void ListView_RecyclesItsRowsAsTheListScrolls()
    {
        Fresh();
        GameObject canvas = Ui("Canvas");
        canvas.SetActive(false);
        UI_ListView lv = ListView("List", canvas.transform, EquipmentRowPrefab());
        ScrollRect sr = lv.GetComponent<ScrollRect>();
        // Top pivots and anchors make the content grow downward from the viewport's top.
        sr.viewport.pivot = new Vector2(0, 1);
        sr.content.anchorMin = new Vector2(0, 1);
        sr.content.anchorMax = new Vector2(1, 1);
        sr.content.pivot = new Vector2(0, 1);
        canvas.SetActive(true);
        lv.SetData(Enumerable.Range(0, 20).Select(i => (UI_ListView.UI_ListViewItemData)new EquipmentPanel.EquipmentPanelItemData(
            new EquipmentDatabase.ED_Object { name = "Item" + i, allowInDemo = true })).ToList());
        // Visible rows are sorted by the number after "Item", so the order on screen does not
        // matter.
        Func<string[]> shown = () => Rows<EquipmentPanelItem>(lv).Select(r => r.nameText.text).OrderBy(n => int.Parse(n.Substring(4))).ToArray();
        // Twenty items fill only nine rows. Scrolling halfway moves them to items 6 to 14, and
        // scrolling back to the top returns 0 to 8.
        Assert.Equal(Enumerable.Range(0, 9).Select(i => "Item" + i), shown());

        sr.verticalNormalizedPosition = 0.5f;
        Engine.RunFrame();
        Assert.Equal(Enumerable.Range(6, 9).Select(i => "Item" + i), shown());
        sr.verticalNormalizedPosition = 1f;
        Engine.RunFrame();
        Assert.Equal(Enumerable.Range(0, 9).Select(i => "Item" + i), shown());
    }

    [Fact]
    public void QuestionPanel_OnlyTheLastQuestionsActionsRun()
    {
        Fresh();
        GameObject canvas = Ui("Canvas");
        canvas.SetActive(false);
        QuestionPanel q = Question(canvas.transform);
        canvas.SetActive(true);
        Assert.False(q.gameObject.activeSelf);
        int first = 0, second = 0;
        q.Show("Warning", "Delete?", "Yes", "No", () => first++, () => { });
        // A second Show replaces the first's texts and actions. Only the last yes action runs, and
        // the panel closes after the answer.
        q.Show("Warning", "Overwrite?", "Overwrite", "Cancel", () => second++, () => { });
        Assert.Equal(new[] { "Overwrite?", "Overwrite" }, new[] { q.informationText.text, q.button1.GetComponentInChildren<Text>().text });
        q.button1.onClick.Invoke();
        Assert.Equal(new[] { 0, 1 }, new[] { first, second });
        Assert.False(q.gameObject.activeSelf);
    }

    [Fact]
    public void MessageSystem_ANewMessageGetsItsFullTime()
    {
        Fresh();
        MessageSystem messages = Messages(null);
        CanvasGroup group = messages.GetComponent<CanvasGroup>();
        Assert.Equal(0f, group.alpha);
        messages.ShowMessage("Saved", 3f);
        // The first message would end at 3 s. A second one at 2 s restarts the timer, so the group
        // is still visible at 4.5 s and hidden by 5.5 s (2 + 3 = 5).
        RunUntil(() => Time.time >= 2f, 5, 0.1f);
        messages.ShowMessage("Saved again", 3f);
        RunUntil(() => Time.time >= 4.5f, 5, 0.1f);
        Assert.Equal(1f, group.alpha);
        RunUntil(() => Time.time >= 5.5f, 5, 0.1f);
        Assert.Equal(0f, group.alpha);
    }

    static WalkableObject Walkable(Vector3 at, bool walkable)
    {
        var go = new GameObject("Walkable");
        go.transform.position = at;
        // The box is 4 by 2 by 4, so placed at y = 1 its top is at y = 2.
        go.AddComponent<BoxCollider>().size = new Vector3(4, 2, 4);
        WalkableObject w = go.AddComponent<WalkableObject>();
        w.walkable = walkable;
        return w;
    }

    [Fact]
    public void NavMeshGenerator_BuildsTheNavMeshFromTheTerrainAndTheWalkableObjects()
    {
        Fresh();
        GameObject terrain = new GameObject("Terrain") { tag = "TerrainPlane" };
        BoxCollider ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.transform.SetParent(terrain.transform);
        // The ground's centre at −0.5 with a height of 1 puts its top at y = 0.
        ground.size = new Vector3(100, 1, 100);
        ground.center = new Vector3(0, -0.5f, 0);
        Walkable(new Vector3(20, 1, 0), true);
        Walkable(new Vector3(-20, 1, 0), false);
        NavMeshGenerator generator = new GameObject("NavMeshGenerator").AddComponent<NavMeshGenerator>();
        // −1 selects every layer for the calculation.
        generator.calculationLayer = -1;
        Func<Vector3, float, Vector3?> sample = (p, d) => UnityEngine.AI.NavMesh.SamplePosition(p, out UnityEngine.AI.NavMeshHit hit, d, UnityEngine.AI.NavMesh.AllAreas) ? hit.position : (Vector3?)null;
        // No NavMesh exists before UpdateNavMesh.
        Assert.Null(sample(new Vector3(5, 0.3f, 5), 1));

        generator.UpdateNavMesh();

        // Points snap to the built mesh: onto the ground top at y = 0, and onto the walkable box's
        // top at y = 2.
        Assert.Equal(new Vector3(5, 0, 5), sample(new Vector3(5, 0.3f, 5), 1));
        Assert.Equal(new Vector3(20, 2, 0), sample(new Vector3(20, 2.5f, 0), 1));
        // Near the unwalkable box nothing lies within 0.5 of ground level.
        Assert.Null(sample(new Vector3(-20, 0, 0), 0.5f));
    }
}
