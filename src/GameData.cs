/*
 * Reads and writes JSON files under GameCore.persistentDataPath with JsonFx, and reads JSON text
 * assets through ResourcesEx. The load methods return object, so callers cast the result to T.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using JsonFx.Json;
using System.IO;

public static class GameData
{
	public static readonly string AUTH_DATA_FILE = "uad";

	/// <summary>
	/// Returns the JSON text it wrote; null data logs an error, writes nothing and returns an empty
	/// string.
	/// </summary>
	public static string SerializeAndSave<T>(T data, string fileName)
	{
		if (data == null)
		{
			Debug.LogError ("Trying to serialize null game data...");
			return string.Empty;
		}

		JsonWriterSettings settings = new JsonWriterSettings();
		settings.PrettyPrint = true;
		settings.Tab = "    ";
		JsonDataWriter jdo = new JsonDataWriter(settings);
		
		string result = string.Empty;
		using (StringWriter sw = new StringWriter())
		{
			jdo.Serialize(sw, data);
            result = sw.ToString();
		}
		
		// Drops whitespace-only lines together with their line breaks, so a padded blank line
		// between two lines of text disappears.
		result = Regex.Replace (result, @"^\s+$[\r\n]*", string.Empty, RegexOptions.Multiline);
		
		string fullFileName = string.Format("{0}/{1}", GameCore.persistentDataPath, fileName);
		
		// StreamWriter creates the file or overwrites an existing one.
		using (StreamWriter sw = new StreamWriter(fullFileName))
		{
			if (sw != null)
			{
				sw.Write(result);
				sw.Close();
 			}
		}
		
		return result;
	}

	public static object LoadAndDeserializeTextAsset<T>(string fileName) where T : class
	{
		TextAsset textAsset = ResourcesEx.Load(fileName, typeof(TextAsset)) as TextAsset;
		if (textAsset == null)
		{
			Debug.LogError(string.Format("File not found: {0}", fileName));
			return null;
		}
		
		return JsonReader.Deserialize(textAsset.text, typeof(T));
	}

	/// <summary>
	/// A missing file returns null without logging, unlike the text-asset loader, which logs an
	/// error.
	/// </summary>
	public static object LoadAndDeserialize<T>(string fileName) where T : class
	{
		string fullFileName = string.Format("{0}/{1}", GameCore.persistentDataPath, fileName);
		if (!File.Exists (fullFileName)) 
			return null;

		object result;
		
		using (StreamReader sw = new StreamReader(fullFileName))
		{
			JsonReaderSettings settings = new JsonReaderSettings();
			JsonDataReader jdo = new JsonDataReader(settings);
			
			result = jdo.Deserialize(sw, typeof(T));
		}
		
		return result;
	}
}
