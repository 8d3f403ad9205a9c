/*
 * Gathers media file paths from a list of folders or single files. Each entry that is an existing
 * directory is expanded breadth-first into itself and all of its subfolders, and each folder's
 * files are kept when their lowercased extension is in the list MovieStudio reports for any file
 * type and their name doesn't start with "$". An entry that isn't a directory is checked the same
 * way as one file. The extension list is static, filled on the first GetFilelist call and shared
 * by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Peru;
using MovieStudio.Interop;

namespace VideoConverter.Classes
{
	public class FileListManager
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		private List<string> filePaths = new List<string>();
		/// <summary>
		/// May be null, in which case GetFilelist returns the list unchanged.
		/// </summary>
		private string[] folder;


		public FileListManager(string[] folder)
		{
			this.folder = folder;
		}

		public FileListManager(string folder)
		{
			this.folder = new string[] { folder };
		}

		

		private static List<string>			m_aValidExtensions = null;
		/// <summary>
		/// Results accumulate in filePaths, so calling this twice on one instance returns
		/// duplicates.
		/// </summary>
		public List<string> GetFilelist()
		{
			// init extensions
			if (m_aValidExtensions == null)
				initExtensions();


			if (folder != null)
			{
				FileInfo info;
                foreach (string folderitem in folder)
                {
					if (Directory.Exists(folderitem))
					{
						var list = subFolders(folderitem);
						foreach (string path in list)
						{
							try
							{
								// Only this folder's own files are read, because subFolders has
								// already listed every level below it.
								string[] files = Directory.GetFiles(path);
								for (int i = 0; i < files.Length; i++)
								{
									info = new FileInfo(files[i]);
									// Also skips names starting with "$".
									if (isValidExtension(info.Extension) && !info.Name.StartsWith("$"))
										filePaths.Add(files[i]);
								}
							}
							catch (UnauthorizedAccessException)
							{
								log.Info("Isn't ImageBitmap(Unauthorized): " + path);
							}
							catch (Exception ex)
							{
								log.Info("Isn't ImageBitmap: " + path);
								log.Exception(ex);
								new Peru.Uri(path);
							}
						}
					}
					else
					{
						try
						{
							info = new FileInfo(folderitem);
							if (isValidExtension(info.Extension) && !info.Name.StartsWith("$"))
								filePaths.Add(folderitem);
						}
						catch (Exception ex)
						{
							log.Info("Isn't ImageBitmap: " + folderitem);
							log.Exception(ex);
							new Peru.Uri(folderitem);
						}
					}
                }
			}
			
			return filePaths;
		}

		/// <summary>
		/// Lowercases the input so it matches the lowercased list, e.g. ".MP4" and ".mp4" give the
		/// same answer; a linear scan, false on no match.
		/// </summary>
		private bool isValidExtension(string sExtension)
		{
			string extension = sExtension.ToLower();
			foreach (string strExtension in m_aValidExtensions)
			{
				if (strExtension.Equals(extension))
					return true;
			}
			return false;
		}

		private void initExtensions()
		{
			m_aValidExtensions = new List<string>();

			using(var extensions = Moviestudio.Instance.GetFileExtensions(Filetypes.FILE_ANY))
			{
				foreach (string ext in extensions)
				{
					m_aValidExtensions.Add(ext.ToLower());
				}
			}
		}

		/// <summary>
		/// Breadth-first walk: the list grows while index moves through it, so root A with
		/// subfolders B and C, and D under B, gives A, B, C, D. Reparse points and
		/// NotContentIndexed folders stay in the list but aren't descended into. Only
		/// UnauthorizedAccessException is caught; any other exception leaves the method.
		/// </summary>
		private List<string> subFolders(string path)
		{
			var returnList = new List<string>();
			returnList.Add(path);
			int index = 0;

			while (index < returnList.Count)
			{
				try
				{
					string folder = returnList[index];
					DirectoryInfo info = new DirectoryInfo(folder);
					if (info.Attributes.HasFlag(FileAttributes.Directory)
						&& !info.Attributes.HasFlag(FileAttributes.ReparsePoint)
						&& !info.Attributes.HasFlag(FileAttributes.NotContentIndexed))
					{
						string[] subFolders = Directory.GetDirectories(folder);
						if (subFolders.Length > 0)
						{
							for (int i = 0; i < subFolders.Length; i++)
							{
								returnList.Add(subFolders[i]);
							}
						}
					}
					index++;
				}
				catch (UnauthorizedAccessException ex)
				{
					log.Exception(ex);
					index++;
				}
			}
			return returnList;
		}
	}
}
