/*
 * Finds the full path of a recently used file whose name matches a window title, by reading the
 * Windows automatic jump list files (*.automaticDestinations-ms) in the user's
 * Recent\AutomaticDestinations folder. Parsed lists are kept in a dictionary with the write time
 * they were loaded at, so a file is parsed again only when it changes, and lists older than seven
 * days are dropped. An LRU cache remembers, per process id, the app id whose list last matched, so
 * that list is searched first before a full scan. Lookups run under a single lock, and
 * SetIsEnabled(true) registers the code page encoding provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JumpList;
using JumpList.Automatic;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.CustomTitle
{
	public class JumpListRecentFileRetriever
	{
		private readonly TimeSpan maxAge = TimeSpan.FromDays(7);
		private readonly TimeSpan refreshInterval = TimeSpan.FromHours(1);
		/// <summary>
		/// Jump list files whose name without extension is one of these keys are skipped by
		/// IsRelevant.
		/// </summary>
		private readonly string[] excludedKeys = new[] { "5f7b5f1e01b83767", "9b9cdc69c1c24e2b" };

		private readonly Dictionary<string, AutomaticDestinationWithTimestamp> destinations = new Dictionary<string, AutomaticDestinationWithTimestamp>();
		/// <summary>
		/// Process id to app id of the list that last matched, holding up to 15 entries for up to
		/// one hour.
		/// </summary>
		private readonly LruCache<int, string> destinationKeyCache = new LruCache<int, string>(15, TimeSpan.FromHours(1));

		private readonly object syncRoot = new object();
		private bool encodingProviderRegistered = false;
		private bool isEnabled = false;

		public bool IsEnabled
		{
			get => isEnabled;
			private set => isEnabled = value;
		}

		public void SetIsEnabled(bool enabled)
		{
			IsEnabled = enabled;
			if (enabled)
			{
				// Registration is guarded by a flag, so enabling more than once registers the
				// provider only once.
				RegisterEncodingProvider();
			}
		}

		/// <summary>
		/// Finds the full path of the file <paramref name="title"/> names in the jump list the process used last, else in all of them.
		/// </summary>
		/// <returns>Whether the jump lists could be read, and the path found (or null).</returns>
		public (bool hadDocument, string actualFilePath) GetRecentFilePathDocument(string title, int processId)
		{
			try
			{
				lock (syncRoot)
				{
					// A hit searches only the remembered list first, after refreshing just that
					// file; a miss refreshes and searches every list.
					var current = GetCachedDestination(processId);
					var (appId, path, _) = current != null ? Retrieve(current, title) : Retrieve(title);
					if (appId != null)
					{
						// A null path also gives a null app id, so the cache is only written when
						// a match was found.
						destinationKeyCache[processId] = appId;
					}

					// True means the lists were read, even if no file matched and the path is
					// null; only an exception gives false.
					return (true, path);
				}
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
				return (false, null);
			}
		}

		private (string, string, DateTimeOffset?) Retrieve(string title)
		{
			Update();
			return Retrieve(title, destinations.Values.ToArray());
		}

		private (string, string, DateTimeOffset?) Retrieve(AutomaticDestinationWithTimestamp current, string title)
		{
			Update(current);

			var result = Retrieve(title, current);

			if (result.Item2 != null)
			{
				return result;
			}

			// No match in the remembered list falls back to the full scan, which also refreshes
			// all other lists.
			return Retrieve(title);
		}

		private AutomaticDestinationWithTimestamp GetCachedDestination(int id)
		{
			var key = destinationKeyCache.GetValueOrDefault(id);
			if (key == null)
			{
				return null;
			}

			return destinations.GetValueOrDefault(key);
		}

		private (string, string, DateTimeOffset?) Retrieve(string title, params AutomaticDestinationWithTimestamp[] destinationsToSearch)
		{
			// Entries whose path contains the title are kept, newest LastModified first, and the
			// first whose file name passes IsRecentFileMatch wins.
			var result = destinationsToSearch
				.SelectMany(d => d.AutomaticDestination.DestListEntries
					.Select(e => new { Entry = e, AppId = d.AutomaticDestination.AppId.AppId }))
				.Where(d => d.Entry.Path.Contains(title, StringComparison.CurrentCultureIgnoreCase))
				.Select(d =>
				{
					try
					{
						return new { Path = d.Entry.Path, FileName = Path.GetFileName(d.Entry.Path), LastModified = d.Entry.LastModified, AppId = d.AppId };
					}
					catch (Exception)
					{
						// An entry whose projection throws is dropped instead of failing the whole
						// search.
						return null;
					}
				})
				.Where(d => d != null)
				.OrderByDescending(d => d.LastModified)
				.ToArray()
				.FirstOrDefault(d => IsRecentFileMatch(d.FileName, title));

			var appId = result != null ? result.AppId : null;
			var path = result != null ? result.Path : null;
			DateTimeOffset? lastModified = result != null ? result.LastModified : null;

			return (appId, path, lastModified);
		}

		private void Update(AutomaticDestinationWithTimestamp current = null)
		{
			var files = GetRecentFiles(current?.AutomaticDestination.SourceFile);
			foreach (var file in files)
			{
				var existingDestination = destinations.GetValueOrDefault(file.Key);
				// A list is parsed again only when its file was written after the stored
				// timestamp, so unchanged files are not reloaded.
				if (existingDestination == null ||
					file.LastWriteTime > existingDestination.Timestamp)
				{
					var destination = JumpList.JumpList.LoadAutoJumplist(file.FilePath);
					destinations[file.Key] = new AutomaticDestinationWithTimestamp(destination, file.LastWriteTime);
				}
			}

			// Expiry uses the stored write time, so a list that was not refreshed in this pass can
			// still be removed.
			var keysToRemove = destinations.Values
				.Where(IsExpired)
				.Select(p => p.AutomaticDestination.AppId.AppId)
				.ToArray();

			foreach (var key in keysToRemove)
			{
				destinations.Remove(key);
			}
		}

		private RecentFileEntry[] GetRecentFiles(string sourceFile)
		{
			// Given a source file, only that one file is checked, with no age or exclusion filter.
			if (sourceFile != null)
			{
				var fileInfo = new FileInfo(sourceFile);
				var entry = RecentFileEntry.FromFile(sourceFile, fileInfo.LastWriteTime);
				return new[] { entry };
			}

			var automaticDestinationPath = Path.Combine(Environment
				.GetFolderPath(Environment.SpecialFolder.Recent), "AutomaticDestinations");

			var directory = new DirectoryInfo(automaticDestinationPath);
			var fileInfos = directory.GetFiles("*.automaticDestinations-ms");

			return fileInfos
				.Select(file => RecentFileEntry.FromFile(file.FullName, file.LastWriteTime))
				.Where(this.IsRelevant)
				.ToArray();
		}

		private void RegisterEncodingProvider()
		{
			lock (this.syncRoot)
			{
				if (this.encodingProviderRegistered)
				{
					return;
				}

				Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
				this.encodingProviderRegistered = true;
			}
		}

		internal static bool IsRecentFileMatch(string fileName, string title)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}

			// The file name must start with the title, ignoring case; for example "report.docx"
			// with title "report" leaves ".docx".
			var remainder = fileName.StartsWith(title, StringComparison.CurrentCultureIgnoreCase)
			 ? fileName.Substring(title.Length)
			 : null;

			// The remainder must be empty or one extension with a single dot: ".docx" passes,
			// ".old.docx" and "s.docx" fail.
			return remainder != null &&
				(remainder == string.Empty ||
				 (remainder.StartsWith(".") &&
				  remainder.LastIndexOf('.') == remainder.IndexOf('.')));
		}

		private bool IsExpired(AutomaticDestinationWithTimestamp destination)
		{
			// The cutoff is midnight today minus seven days, not the current time minus seven
			// days.
			return destination.Timestamp < DateTime.Today.Subtract(maxAge);
		}

		private bool IsRelevant(RecentFileEntry entry)
		{
			return entry.LastWriteTime > DateTime.Today.Subtract(maxAge) &&
				excludedKeys.Contains(entry.Key) == false;
		}

		internal class RecentFileEntry
		{
			private readonly string filePath;
			private readonly string key;
			private readonly DateTime lastWriteTime;

			public string FilePath => filePath;

			public string Key => key;

			public DateTime LastWriteTime => lastWriteTime;

			public RecentFileEntry(string filePath, string key, DateTime lastWriteTime)
			{
				this.filePath = filePath;
				this.key = key;
				this.lastWriteTime = lastWriteTime;
			}

			public static RecentFileEntry FromFile(string filePath, DateTime lastWriteTime)
			{
				// The key is the jump list file name without its extension, which is also what
				// excludedKeys is compared against.
				var key = Path.GetFileNameWithoutExtension(filePath);
				return new RecentFileEntry(filePath, key, lastWriteTime);
			}
		}
	}
}
