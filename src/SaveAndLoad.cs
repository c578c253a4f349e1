/*
 * Writes and reads whole text files by name in the Personal special folder. Both methods build the
 * same path, so LoadText finds what SaveText wrote.
 */
using System;
using System.IO;

namespace Fenvivel
{
    public class SaveAndLoad
    {
        public void SaveText(string filename, string text)
        {
            String path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);
            System.IO.File.WriteAllText(path, text);
        }

        public String LoadText(string filename)
        {
            String path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);
            // A missing file gives an empty string instead of an exception.
            if (System.IO.File.Exists(path))
                return System.IO.File.ReadAllText(path);
            else
                return "";
        }
    }
}
