/*
 * Finds configuration files by scanning every subdirectory of an apps directory for a Config
 * folder holding the named structure directory, then keeps the files that match a search pattern.
 * The full match list for each combination of directory, structure and pattern is built once under
 * a lock, sorted, and kept in a static dictionary. Later calls with the same combination reuse
 * that list, and nothing in this class removes entries from it. Selectors then filter the cached
 * list by the file name's dot-separated parts, where "@" on either side matches any part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace Mediachase.Velbero.Core
{
	public class FileResolverItem
	{
		string _key1;
		long _key2;
		
		string _filePath;
		string _extensionName;

		public string FilePath
		{
			get { return _filePath; }
			set { _filePath = value; }
		}

		public string ExtensionName
		{
			get { return _extensionName; }
			set { _extensionName = value; }
		}

		public string Key1
		{
			get { return _key1; }
			set { _key1 = value; }
		}

		public long Key2
		{
			get { return _key2; }
			set { _key2 = value; }
		}

		/// <summary>
		/// Null items sort first. Other items are ordered by name case-insensitively, then by
		/// creation time ticks, so files with the same name keep their creation order.
		/// </summary>
		internal static int Compare(FileResolverItem x, FileResolverItem y)
		{
			int ret = 0;
			if (x == null)
			{
				if (y != null)
					ret = -1;
			}
			else
				if (y == null)
					ret = 1;
				else
				{
					ret = string.Compare(x._key1, y._key1, true, CultureInfo.InvariantCulture);

					if (ret == 0)
						ret = x._key2.CompareTo(y._key2);
				}

			return ret;
		}
	}

	public sealed class FileResolver
	{
		static Dictionary<string, IList<FileResolverItem>> _collections = new Dictionary<string, IList<FileResolverItem>>();

		private FileResolver() { }

		public const string NameAny = "@";
		public const char NamePartSplitter = '.';
		public const string ConfigDir = "Config";
		const string KeySplitter = "::";

		public static IList<FileResolverItem> GetFilesSingleSelector(string appsDir, string structureName, string searchPattern, string[] selector)
		{
			// An empty or null selector becomes null, which later means that no filtering is
			// applied.
			string[][] multiSelector = null;
			if (selector != null && selector.Length > 0)
				multiSelector = new string[][] { selector };

			return GetFilesMultipleSelector(appsDir, structureName, searchPattern, multiSelector);
		}

		public static IList<FileResolverItem> GetFilesMultipleSelector(string appsDir, string structureName, string searchPattern, string[][] selectors)
		{
			IList<FileResolverItem> result;
			// Cache key, made of the directory, structure name and pattern joined with "::".
			string key = appsDir + KeySplitter + structureName + KeySplitter + searchPattern;

			lock (_collections)	// Enter critical section
			{
				if (_collections.ContainsKey(key))
				{
					result = _collections[key];
				}
				else
				{
					List<FileResolverItem> allMatches = new List<FileResolverItem>();

					string[] appDirs = Directory.GetDirectories(appsDir);
					foreach (string appDir in appDirs)
					{
						string packageName = Path.GetFileName(appDir);
						string strDir = appDir + Path.DirectorySeparatorChar + ConfigDir + Path.DirectorySeparatorChar + structureName;
						if (Directory.Exists(strDir))
						{
							string[] files = Directory.GetFiles(strDir, searchPattern);
							foreach (string filePath in files)
							{
								FileResolverItem item = new FileResolverItem();
								item.FilePath = filePath;
								// The package name is the name of the app subdirectory the file
								// was found in.
								item.ExtensionName = packageName;
								item.Key1 = Path.GetFileNameWithoutExtension(filePath);
								item.Key2 = File.GetCreationTime(filePath).Ticks;

								allMatches.Add(item);
							}
						}
					}
					allMatches.Sort(FileResolverItem.Compare);
					_collections.Add(key, allMatches);

					result = allMatches;
				}
			}

			// Find appropiate item based on the criteria
			List<FileResolverItem> files2 = new List<FileResolverItem>();
			if (selectors == null || selectors.Length == 0)
			{
				files2.AddRange(result);
			}
			else
			{
				foreach (FileResolverItem item in result)
				{
					string fileName = Path.GetFileNameWithoutExtension(item.FilePath);
					string[] parts = fileName.Split(NamePartSplitter);

					foreach (string[] selectorItem in selectors)
					{
						bool match = true;
						// Only the parts present on both sides are compared, so extra parts are
						// ignored. For example, the file "Task.@.Edit" gives [Task, @, Edit], and
						// the selector [task, List] compares two parts: "Task" equals "task"
						// ignoring case, and "@" matches anything, so the file matches.
						int minLength = Math.Min(parts.Length, selectorItem.Length);
						for (int i = 0; i < minLength; i++)
						{
							if ((parts[i] != NameAny) && (selectorItem[i] != NameAny))
								if (0 != string.Compare(parts[i], selectorItem[i], true, CultureInfo.InvariantCulture))
								{
									match = false;
									break;
								}
						}

						if (match)
						{
							files2.Add(item);
							// Stops after the first matching selector so each file is added at
							// most once.
							break;
						}
					}
				}
			}


			return files2;
		}
	}
}
