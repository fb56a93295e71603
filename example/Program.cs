// The start: plays the engine's part for the first scene, "MainScreen", runs frames and prints what happened.
using System;
using System.IO;
using Databox;
using UnityEngine;

static class Program
{
    static void Main(string[] args)
    {
        // The first argument, if given, is the save folder; otherwise a folder under the system
        // temp path is used. It is created so the saves can be written there.
        string saveDir = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "kickgame-example");
        Directory.CreateDirectory(saveDir);
        // The Data folder beside the executable holds the two plain json sources.
        string data = Path.Combine(AppContext.BaseDirectory, "Data");

        // Each database gets only a path and an encryption flag: the three saves are encrypted,
        // while the json files are read unencrypted.
        DataboxObject Db(string path, bool encrypted)
        {
            var db = ScriptableObject.CreateInstance<DataboxObject>();
            db.savePath = path;
            db.encryption = encrypted;
            return db;
        }
        var settingsSave = Db(Path.Combine(saveDir, "settings.sav"), true);
        var gameSave = Db(Path.Combine(saveDir, "game.sav"), true);
        var runSave = Db(Path.Combine(saveDir, "run.sav"), true);
        var initial = Db(Path.Combine(data, "initial.json"), false);
        var defaultTables = Db(Path.Combine(data, "defaultTables.json"), false);

        // This is assigned only inside the scene callback, so reading it below relies on the scene
        // having been built first.
        GameObject continueButton = null;
        EngineHost.RegisterScene("MainScreen", () =>
        {
            var fade = new GameObject("BlackScreenFade").AddComponent<BlackScreenFade>();
            // SetField fills the named fields of each component.
            EngineHost.SetField(fade, "canvasGroup", fade.gameObject.AddComponent<CanvasGroup>());

            var initer = new GameObject("DataBaseIniter").AddComponent<DataBaseIniter>();
            EngineHost.SetField(initer, "settingsSave", settingsSave);
            EngineHost.SetField(initer, "gameSave", gameSave);
            EngineHost.SetField(initer, "runSave", runSave);
            EngineHost.SetField(initer, "initial", initial);
            EngineHost.SetField(initer, "defaultTables", defaultTables);

            continueButton = new GameObject("ContinueButton");
            // The button starts inactive, so "Continue shown" prints true only if the menu turns
            // it on.
            continueButton.SetActive(false);
            var menu = new GameObject("MainMenu").AddComponent<MainMenu>();
            EngineHost.SetField(menu, "runSave", runSave);
            EngineHost.SetField(menu, "gameSave", gameSave);
            EngineHost.SetField(menu, "initial", initial);
            EngineHost.SetField(menu, "defaultTable", defaultTables);
            EngineHost.SetField(menu, "_continueButton", continueButton);
            // The loader sits on the menu's GameObject and gets the run and game saves before the
            // menu is given it.
            var areaBankLoader = menu.gameObject.AddComponent<FMODAreaBankLoader>();
            EngineHost.SetField(areaBankLoader, "_runSave", runSave);
            EngineHost.SetField(areaBankLoader, "_gameSave", gameSave);
            EngineHost.SetField(menu, "_areaBankLoader", areaBankLoader);
        });

        UnityEngine.SceneManagement.SceneManager.LoadScene("MainScreen");
        // Three frames pass after the load before any result is read.
        EngineHost.Frames(3);
        Console.WriteLine("Scene: " + EngineHost.ActiveScene);
        foreach (var file in new[] { settingsSave.savePath, gameSave.savePath, runSave.savePath })
        {
            Console.WriteLine($"Save {Path.GetFileName(file)}: {(File.Exists(file) ? "exists" : "missing")}");
        }
        // The menu is found after the scene exists and is used later for NewGame.
        var menuObject = UnityEngine.Object.FindObjectOfType<MainMenu>();
        Console.WriteLine("Continue shown: " + continueButton.activeSelf);
        Console.WriteLine("Gum coins: " + DataBoxTools.GetGumCoins(gameSave).Value);

        Console.WriteLine("Settings: master volume slider to 0.5");
        var slider = new GameObject("MasterVolume").AddComponent<UnityEngine.UI.Slider>();
        var volume = slider.gameObject.AddComponent<SettingsVolume>();
        EngineHost.SetField(volume, "VCAPath", "vca:/Master");
        EngineHost.SetField(volume, "slider", slider);
        // The slider is built outside the scene, so its listener is wired by hand. Setting value
        // below fires SetVolume, and the result is read back by the VCA path.
        slider.onValueChanged.AddListener(volume.SetVolume);
        EngineHost.Frame();
        slider.value = 0.5f;
        Console.WriteLine("FMOD VCA vca:/Master: " + FMODUnity.RuntimeManager.VcaVolumes["vca:/Master"]);

        Console.WriteLine("Pressing New Game");
        menuObject.NewGame();
        // Game time runs for 1.5 seconds so the scene change started by NewGame can finish before
        // the scene and static flags are printed.
        EngineHost.Run(1.5f);
        Console.WriteLine("Scene loaded: " + EngineHost.ActiveScene);
        Console.WriteLine("New game: " + StaticSettings.IS_NEW_GAME + ", tutorial: " + StaticSettings.DO_PLAY_TUTORIAL);
    }
}
