using System;
using System.IO;
using Databox;
using UnityEngine;

/// <summary>
/// Base of every test: a fresh engine, fresh static settings and the five save objects of the game,
/// with the saves in a temporary folder and the defaults and initial tables from src/Data.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string SaveDir = Path.Combine(Path.GetTempPath(), "kickgame-tests", Guid.NewGuid().ToString("N"));
    protected readonly DataboxObject SettingsSave, GameSave, RunSave, Initial, DefaultTables;

    protected GameTest()
    {
        EngineHost.Reset();
        StaticSettings.IS_SHOW_DEMO = false;
        StaticSettings.DO_PLAY_TUTORIAL = true;
        StaticSettings.LAST_CONTROL_SCHEMA = "";
        StaticSettings.DIFFICULTY_ID = "Normal";
        StaticSettings.IS_NEW_GAME = false;
        StaticSettings.BIOTOP_ID = 0;
        Directory.CreateDirectory(SaveDir);
        SettingsSave = Db(Path.Combine(SaveDir, "settings.sav"), true);
        GameSave = Db(Path.Combine(SaveDir, "game.sav"), true);
        RunSave = Db(Path.Combine(SaveDir, "run.sav"), true);
        Initial = Db(Path.Combine(AppContext.BaseDirectory, "Data", "initial.json"), false);
        DefaultTables = Db(Path.Combine(AppContext.BaseDirectory, "Data", "defaultTables.json"), false);
    }

    protected static DataboxObject Db(string path, bool encrypted)
    {
        var db = ScriptableObject.CreateInstance<DataboxObject>();
        db.savePath = path;
        db.encryption = encrypted;
        return db;
    }

    /// <summary>
    /// Adds a component on a new object and sets the given serialized fields, as the scene would.
    /// </summary>
    protected static T Add<T>(params (string field, object value)[] fields) where T : Component
    {
        return Set(new GameObject(typeof(T).Name).AddComponent<T>(), fields);
    }

    protected static T Set<T>(T target, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
        {
            EngineHost.SetField(target, field, value);
        }
        return target;
    }

    /// <summary>
    /// Runs the game's DataBaseIniter once, as the main screen does, so the saves exist and are loaded.
    /// </summary>
    protected void BootSaves()
    {
        Add<DataBaseIniter>(("settingsSave", SettingsSave), ("gameSave", GameSave), ("runSave", RunSave), ("initial", Initial), ("defaultTables", DefaultTables));
        EngineHost.Frame();
        Initial.LoadDatabase();
    }

    public virtual void Dispose()
    {
        EngineHost.Reset();
        try { Directory.Delete(SaveDir, true); } catch (IOException) { }
    }
}
