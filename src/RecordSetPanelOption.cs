/*
 * Keeps on/off settings in PlayerPrefs as 1 or 0. After its first read, each key is cached in a
 * static dictionary so later reads skip PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

public class RecordSetPanelOption {

	public const string KEY_BGM_SWITCH = "Bgm"; //背景音开关
	public const string KEY_SOUND_SWITCH = "Sound"; //音效开关
    public const string KEY_AUTO_LOGIN = "AutoLogin"; //自动登录

    private static Dictionary<string,int> optionDict = new Dictionary<string, int>();

	public static bool GetBoolOption(string key,bool defaultVal = true){
		if (!optionDict.ContainsKey (key)) {
			int defVal = defaultVal ? 1 : 0;
			// A missing pref falls back to the caller's default, and that default is then cached.
			optionDict [key] = PlayerPrefs.GetInt (key, defVal);
		}
		return optionDict [key] == 1;
	}

	public static void SetBoolOption(string key, bool val){
		int valInt = val ? 1 : 0; 
		PlayerPrefs.SetInt (key, valInt);
		optionDict [key] = valInt;
	}
	
}
