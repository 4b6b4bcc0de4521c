using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace GameCore.Tools
{
    public static class SerializationUtil
    {
        /// <summary>
        /// A scene object's id: the MD5 (lowercase hex) of its hierarchy path from the root, e.g.
        /// "Bunker/Doors/#3", so the same object gets the same id in the exported level (the
        /// levels in Resources/levels were exported so) and in the running scene.
        /// </summary>
        public static string GetGameObjectPathMD5(GameObject gameObject)
        {
            var path = new StringBuilder();
            for (var t = gameObject.transform; t != null; t = t.parent)
            {
                path.Insert(0, (t.parent != null ? "/" : "") + t.name);
            }
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(path.ToString()));
                var hex = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
