// Stand-in for FileAccessPlugin, another plug-in: loads an image file by name from below the
// running program's folder.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace FileAccessPlugin
{
    public static class Image
    {
        public static Texture2D LoadTexture(string fileName)
        {
            string path = Directory.GetFiles(AppContext.BaseDirectory, fileName, SearchOption.AllDirectories).FirstOrDefault();
            if (path == null) { throw new FileNotFoundException("No file named " + fileName + " below " + AppContext.BaseDirectory, fileName); }
            return new Texture2D() { name = Path.GetFileName(path) };
        }
    }
}
