/*
 * Mutable static fields shared by all code and scenes. Values hold until changed, starting from
 * these defaults.
 */
using System.Collections.Generic;

static public class StaticSettings
{
    static public bool IS_SHOW_DEMO = false;
    static public bool DO_PLAY_TUTORIAL = true;
    static public string LAST_CONTROL_SCHEMA = "";
    static public string DIFFICULTY_ID = "Normal";
    static public bool IS_NEW_GAME = false;
    static public int BIOTOP_ID = 0;
    static public List<int> BIOTOPE_IDS = new List<int>() { 0, 1, 2, 3, 4 };
}
