/*
 * Checks that a changed key binding comes back after a save, a reset to defaults and a load, and
 * that an untouched one comes back as R; each test starts with a reset engine and its own data
 * folder.
 */
using System.IO;
using UnityEngine;
using Xunit;

// Key bindings: saved to PlayerPrefs and loaded back.
[Collection("Engine")]
public class ControlsTests
{
    public ControlsTests()
    {
        Engine.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "controls-tests-" + System.Guid.NewGuid());
    }

    [Fact]
    public void ChangedKeyComesBackFromPlayerPrefs()
    {
        Controls.RestoreDefaults();
        Controls.SaveControls();
        Controls.jumpKey = KeyCode.J;
        Controls.SaveControls();
        Controls.RestoreDefaults();

        Controls.LoadControls();

        Assert.Equal(KeyCode.J, Controls.jumpKey);
        Assert.Equal(KeyCode.R, Controls.reloadKey);
    }
}
