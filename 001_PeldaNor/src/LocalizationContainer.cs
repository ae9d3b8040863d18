/*
 * Asset holding string tables: each outer string key maps to a LanguageDict of string-to-string
 * entries.
 */
using System;

using UnityEngine;

using AdvancedInspector;

public class LocalizationContainer : ScriptableObject
{
	[SerializeField]
	public LanguagesDict Dict = new LanguagesDict();
}

[Serializable]
public class LanguageDict: UDictionary<string, string>
{
}

[Serializable]
public class LanguagesDict: UDictionary<string, LanguageDict>
{
}
