// Stand-in for Ash_Lang2 (Ash_Lang2.Interop.dll), the language manager; see README.md.
// Language files: "<prefix><language id>.lng" (e.g. "CommonCS-de-de.lng") in the folders given to
// Add/AddEx; UTF-8 lines "key=text", "#" starts a comment line, "\n" in a text is a line break.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ash_Lang2.Interop;
using LangID2.Interop;

namespace Ash_Lang2
{
    public static class AshLangManager
    {
        public const string FILE_EXTENSION = ".lng";

        private class Source
        {
            public string Folder;
            public string Prefix;
            public string AppId;
        }

        private static readonly object sync = new object();
        private static readonly List<Source> sources = new List<Source>();
        private static LanguageID currentLanguage = LanguageID.SystemLanguageID;
        private static Dictionary<string, string> texts;

        public static event EventHandler LanguageChanged;

        /// <summary>registers the language files "prefix*.lng" of appId in a native folder</summary>
        public static void Add(string sFolder, string sPrefix, string sAppId)
        {
            lock (sync)
            {
                sources.Add(new Source { Folder = sFolder, Prefix = sPrefix, AppId = sAppId });
                texts = null;
            }
        }

        /// <summary>registers the language files "appId-*.lng" in the folder given as URI</summary>
        public static void AddEx(string sFolderUri, string sAppId)
        {
            Add(Peru.Pathes.UriToNativePath(new Peru.Uri(sFolderUri)), sAppId + "-", sAppId);
        }

        public static LanguageID CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                lock (sync)
                {
                    if (value == null || value.Equals(currentLanguage))
                        return;
                    currentLanguage = value;
                    texts = null;
                }
                if (LanguageChanged != null)
                    LanguageChanged(null, EventArgs.Empty);
            }
        }

        private static string[] LanguageFiles(Source source)
        {
            if (!Directory.Exists(source.Folder))
                return new string[0];
            return Directory.GetFiles(source.Folder, source.Prefix + "*" + FILE_EXTENSION).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        private static List<LanguageFile> GetLanguageFiles(string sAppId)
        {
            lock (sync)
                return sources.Where(s => s.AppId == sAppId)
                    .SelectMany(s => LanguageFiles(s).Select(f => new LanguageFile(new LanguageID(Path.GetFileNameWithoutExtension(f).Substring(s.Prefix.Length)))))
                    .GroupBy(l => l.LanguageID.FullID).Select(g => g.First()).ToList();
        }

        /// <summary>number of languages found for appId</summary>
        public static int GetLanguageCount(string sAppId)
        {
            return GetLanguageFiles(sAppId).Count;
        }

        public static LanguageFile GetLanguageFile(string sAppId, int index)
        {
            return GetLanguageFiles(sAppId)[index];
        }

        /// <summary>folder/prefix + current language + suffix + extension if that file exists, else null</summary>
        public static Peru.Uri FindLocalizedFile(Peru.Uri folder, string sPrefix, string sSuffix, string sExtension)
        {
            string path = Path.Combine(Peru.Pathes.UriToNativePath(folder), sPrefix + CurrentLanguage.FullID + sSuffix + sExtension);
            return File.Exists(path) ? Peru.Pathes.NativePathToUri(path) : null;
        }

        /// <summary>the text of key in the current language, or null</summary>
        internal static string Lookup(string sKey)
        {
            lock (sync)
            {
                if (texts == null)
                    texts = LoadTexts();
                string text;
                return texts.TryGetValue(sKey, out text) ? text : null;
            }
        }

        private static Dictionary<string, string> LoadTexts()
        {
            var result = new Dictionary<string, string>();
            foreach (Source source in sources)
            {
                string file = Path.Combine(source.Folder, source.Prefix + currentLanguage.FullID + FILE_EXTENSION);
                if (!File.Exists(file))
                    continue;
                foreach (string line in File.ReadAllLines(file))
                {
                    int eq = line.IndexOf('=');
                    if (eq <= 0 || line.StartsWith("#"))
                        continue;
                    string key = line.Substring(0, eq).Trim();
                    if (!result.ContainsKey(key))
                        result[key] = line.Substring(eq + 1).Replace("\\n", "\n");
                }
            }
            return result;
        }
    }
}
