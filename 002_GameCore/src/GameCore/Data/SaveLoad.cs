/*
 * Writes and reads one object graph with BinaryFormatter in a file under
 * Application.persistentDataPath, joined to the path with a slash. The saved object must be
 * serializable. Callers cast the returned object themselves.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;


namespace GameCore.Data {
	public static class SaveLoad {
		public static void SaveData(object data, string path) {
			BinaryFormatter bf = new BinaryFormatter();
			FileStream file = File.Create(Application.persistentDataPath + "/" + path);
			bf.Serialize(file, data);
			file.Close();
		}

		public static object LoadData(string path) {
			if (File.Exists(Application.persistentDataPath + "/" + path)) {
				BinaryFormatter bf = new BinaryFormatter();
				FileStream file = File.Open(Application.persistentDataPath + "/" + path, FileMode.Open);
				object ds = bf.Deserialize(file);
				file.Close();
				return ds;
			}

			// A missing file is not an error; the caller gets null.
			return null;
		}
	}
}
