using System;
using System.IO;
using System.Linq;
using Ash_Lang2;
using Ash_Lang2.Interop;
using LangID2.Interop;
using Peru;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The path and URI rules of Peru that Common and the programs rest on, on the real file system.
    /// </summary>
    public class PeruPathTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "peru tests " + Guid.NewGuid().ToString("N"));

        public PeruPathTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void NativePathAndUriConvertBothWaysWithEscapedNames()
        {
            string file = Path.Combine(dir, "my file #1.txt");

            Peru.Uri uri = Pathes.NativePathToUri(file);

            Assert.Equal("file", uri.Scheme);
            Assert.DoesNotContain(" ", uri.ToString());
            Assert.Equal("my file #1.txt", uri.Filename);
            Assert.Equal(file, Pathes.UriToNativePath(uri));
            Assert.Equal(file, Pathes.UriToNativePath(new Peru.Uri(uri.ToString())));
        }

        [Fact]
        public void ParentFolderEndsWithASeparatorAndRelativeUrisResolveAgainstIt()
        {
            Peru.Uri file = Pathes.NativePathToUri(Path.Combine(dir, "app.exe"));

            Peru.Uri folder = file.ParentFolderURI;

            // AshApplication.LanguagePath appends "lang\" to this path
            Assert.Equal(dir + Path.DirectorySeparatorChar, Pathes.UriToNativePath(folder));
            Assert.True(Pathes.HasParentFolder(file));
            Assert.True(file.IsChildOf(folder));
            Assert.False(folder.IsChildOf(Pathes.NativePathToUri(dir)));
            Assert.Equal(Path.Combine(dir, "profile", "profile.xml"), Pathes.UriToNativePath(new Peru.Uri(folder, new Peru.Uri("profile/profile.xml"))));
            // FolderTreeControl.SelectFolder compares a folder with and without the final slash
            Assert.Equal(Pathes.NativePathToUri(dir), folder);
            Assert.False(Pathes.HasParentFolder(Pathes.NativePathToUri(Path.GetPathRoot(dir))));
        }

        [Fact]
        public void CursorListsTheFilesAndFoldersOfAFolder()
        {
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));

            var found = new System.Collections.Generic.List<string>();
            using (FileObjectCursor cursor = FileSystemManager.CreateVirtualFolderContentsCursor(Pathes.NativePathToUri(dir)))
            {
                while (cursor.Next())
                    found.Add(cursor.GetURI().Filename + (cursor.IsFile() ? ":file" : "") + (((FileObject)cursor).IsFolder() ? ":folder" : ""));
            }

            Assert.Equal(new[] { "a.txt:file", "sub:folder" }, found.OrderBy(s => s));
            Assert.Null(FileSystemManager.GetFileObject(Pathes.NativePathToUri(Path.Combine(dir, "missing"))));
        }

        [Fact]
        public void NumericComparerOrdersNumbersByValue()
        {
            var numeric = Peru.StringComparer.CreateStringComparer(Peru.StringComparer.DefaultStringComparer.NUMERIC);

            Assert.True(numeric.CompareStrings("file2.txt", "file10.txt") < 0);
            Assert.True(numeric.CompareStrings("File10", "file9") > 0);
            Assert.Equal(0, numeric.CompareStrings("a01", "A1"));
        }
    }

    /// <summary>
    /// Ash_Lang2's lookup in language files with fallback to the default text. The language
    /// manager is one per process, so these tests run one after the other.
    /// </summary>
    [Collection("AshLangManager")]
    public class AshLangTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "lang tests " + Guid.NewGuid().ToString("N"));

        public AshLangTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllLines(Path.Combine(dir, "TestApp-de-de.lng"), new[] { "# comment", "Test.Key=Weiter", "Test.Lines=eins\\nzwei" });
            File.WriteAllLines(Path.Combine(dir, "TestApp-fr-fr.lng"), new[] { "Test.Key=Suivant" });
            File.WriteAllLines(Path.Combine(dir, "Other-nl-nl.lng"), new[] { "Test.Key=Volgende" });
            AshLangManager.AddEx(Pathes.NativePathToUri(dir).ToString(), "TestApp");
        }

        public void Dispose()
        {
            AshLangManager.CurrentLanguage = new LanguageID("en-us");
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TextComesFromTheCurrentLanguageFileElseTheDefault()
        {
            AshLangManager.CurrentLanguage = new LanguageID("de-DE");

            Assert.Equal("Weiter", Lang._("Test.Key", "Next"));
            Assert.Equal("eins\nzwei", Lang._("Test.Lines", ""));
            Assert.Equal("Cancel", Lang._("Test.Missing", "Cancel"));

            AshLangManager.CurrentLanguage = new LanguageID("es-es");
            Assert.Equal("Next", Lang._("Test.Key", "Next"));
        }

        [Fact]
        public void LanguagesAreListedPerApplicationAndChangesAreAnnounced()
        {
            AshLangManager.CurrentLanguage = new LanguageID("en-us");
            int changes = 0;
            EventHandler handler = (s, e) => changes++;
            AshLangManager.LanguageChanged += handler;
            try
            {
                AshLangManager.CurrentLanguage = new LanguageID("fr-fr");
                AshLangManager.CurrentLanguage = new LanguageID("fr-FR");
            }
            finally
            {
                AshLangManager.LanguageChanged -= handler;
            }

            Assert.Equal(1, changes);
            Assert.Equal("Suivant", Lang._("Test.Key", "Next"));
            Assert.Equal(2, AshLangManager.GetLanguageCount("TestApp"));
            Assert.Equal(new[] { "de-de", "fr-fr" }, Enumerable.Range(0, 2).Select(i => AshLangManager.GetLanguageFile("TestApp", i).LanguageID.FullID));
            Assert.Equal(Path.Combine(dir, "TestApp-fr-fr.lng"), Pathes.UriToNativePath(AshLangManager.FindLocalizedFile(Pathes.NativePathToUri(dir), "TestApp-", "", ".lng")));
        }
    }
}
