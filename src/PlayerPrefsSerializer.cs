/*
 * Converts serializable objects to Base64 text through one shared BinaryFormatter. Save and Load
 * keep that text in Unity PlayerPrefs under a key, while Encode and Decode hand it back directly.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class PlayerPrefsSerializer
{
	public static BinaryFormatter bf = new BinaryFormatter();

	public static void Save(string prefKey, object serializableObject)
	{
		MemoryStream ms = new MemoryStream();
        bf.Serialize(ms, serializableObject);
        string valueString = Convert.ToBase64String(ms.ToArray());
        UnityEngine.PlayerPrefs.SetString(prefKey, valueString);
	}

	public static T Load<T>(string prefKey)
	{
		// A missing key yields default(T), which is null for reference types, instead of throwing.
		if(!UnityEngine.PlayerPrefs.HasKey(prefKey))
		{
			return default(T);
		}

		string rawData = UnityEngine.PlayerPrefs.GetString(prefKey);
		MemoryStream ms = new MemoryStream(Convert.FromBase64String(rawData));
		// The cast throws if the stored object is not a T.
		var savedStats = (T)bf.Deserialize(ms);
		return savedStats;
	}

	public static string Encode(object serializableObject)
	{
		MemoryStream ms = new MemoryStream();
        bf.Serialize(ms, serializableObject);
        string encodedString = Convert.ToBase64String(ms.ToArray());
		return encodedString;
	}

	public static T Decode<T>(string serialized)
	{
		MemoryStream ms = new MemoryStream(Convert.FromBase64String(serialized));
		var savedStats = (T)bf.Deserialize(ms);
		return savedStats;
	}
}
