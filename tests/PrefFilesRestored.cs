/*
 * Moves the three preference XML files out of the application's startup folder before a test and
 * puts them back afterwards, so each test starts without saved preferences. The constructor keeps
 * the bytes of each file that exists and deletes it. Dispose writes those bytes back, and deletes
 * any file that a test created where none existed before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Shogidokoro.Tests
{
    // 設定ファイル (Application.StartupPath の XML) を書き換えるテストは、前後で退避・復元する
    public abstract class PrefFilesRestored : IDisposable
    {
        static readonly string[] prefFiles = { "Shogidokoro.xml", "Engine.xml", "GameResult.xml" };
        /// <summary>
        /// Holds an entry only for a file that existed at construction; Dispose uses that to choose
        /// between restoring the file and deleting it.
        /// </summary>
        readonly Dictionary<string, byte[]> savedFiles = new Dictionary<string, byte[]>();

        protected PrefFilesRestored()
        {
            foreach (string name in prefFiles)
            {
                string path = Path.Combine(Application.StartupPath, name);
                if (File.Exists(path))
                {
                    savedFiles[name] = File.ReadAllBytes(path);
                    File.Delete(path);
                }
            }
        }

        public void Dispose()
        {
            foreach (string name in prefFiles)
            {
                string path = Path.Combine(Application.StartupPath, name);
                if (savedFiles.ContainsKey(name))
                    File.WriteAllBytes(path, savedFiles[name]);
                else if (File.Exists(path))
                    File.Delete(path);
            }
        }
    }
}
