/*
 * Derives a document name and group for a window from its title, using tab-separated rules read
 * from a local Settings.txt and a shared Common.txt. GetDocument runs under one lock. It first
 * asks RecentFileCache for a stored result, then tries each rule whose process name matches and
 * returns the first result with a non-empty group name. Rules load lazily. The first read of
 * LocalRulesFilePath starts a watcher whose change event clears the rules, so the next call
 * rereads both files. When the jump-list retriever is enabled, it can supply an actual file path
 * as the document name.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
	[DocumentRetreiver(DocumentCacheOption = default(DocumentCacheOption), CallOrder = 11)]
	public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
	{
		private readonly string commonRulesDir;

		private readonly string localRulesDir;
		private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
		private readonly RecentFileCache recentFileCache = new RecentFileCache();

		private CustomTitleFileWatcher fileWatcher;

		private string localRulesFilePath;
		private string commonRulesFilePath;
		/// <summary>
		/// Null means the rules are not loaded yet or were invalidated by a file change; it is read
		/// and reset only under thisLock.
		/// </summary>
		private WindowRule[] rules;

		private readonly object thisLock = new object();

		private string LocalRulesFilePath
		{
			get
			{
				if (localRulesFilePath == null)
				{
					localRulesFilePath = GetLocalRulesFilePath();
					// The field is assigned before this call because StartWatchingChanges reads
					// LocalRulesFilePath again, and that second read must see a non-null value.
					StartWatchingChanges();
				}
				return localRulesFilePath;
			}
		}

		private string CommonRulesFilePath
		{
			get
			{
				if (commonRulesFilePath == null)
					commonRulesFilePath = GetCommonRulesFilePath();
				return commonRulesFilePath;
			}
		}

		private WindowRule[] Rules
		{
			get
			{
				if (rules == null)
					rules = ReadRules(LocalRulesFilePath).Union(ReadRules(CommonRulesFilePath)).ToArray();
				return rules;
			}
		}

		public string GetCommonRulesFilePath()
		{
			return Path.Combine(commonRulesDir, "Common.txt");
		}

		public string GetLocalRulesFilePath()
		{
			return Path.Combine(localRulesDir, "Settings.txt");
		}

		public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
		{
			this.commonRulesDir = commonRulesDir;
			this.localRulesDir = localRulesDir;
			this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
		}

		public DocumentInfo GetDocument(ApplicationInfo application)
		{
			lock (thisLock)
			{
				if (Rules != null)
				{
					// Cache results until document changes.
					DocumentInfo result = recentFileCache.GetOrClearFromCache(application);
					if (result != null)
						return result;

					foreach (var rule in Rules.Where(x => string.Equals(application.ProcessName, x.ProcessName, StringComparison.OrdinalIgnoreCase)))
					{
						string documentGroupName = "";
						string documentName = "";
						if (rule.NamePattern != null)
						{
							// The pattern rewrites the whole title, and unmatched text stays. For
							// example, the title "Report.docx - Word" with regex "(.+) - Word" and
							// pattern "$1" gives "Report.docx". A title with no match skips this
							// rule.
							if (!ReplaceRegexUsingCaptureGroupNames(application.WindowTitle, rule.TitleRegex, rule.NamePattern, out documentGroupName))
								continue;
						}
						else
						{
							Match match = Regex.Match(application.WindowTitle, rule.TitleRegex);
							// A regex with no capture group leaves the group name empty, so the
							// rule produces nothing and the loop moves on.
							if (match.Success && match.Groups.Count >= 2)
							{
								// Use the first non-empty capture group as DocumentGroupName.
								for (int i = 1; i < match.Groups.Count; i++)
								{
									documentGroupName = match.Groups[i].ToString().Trim();
									if (!string.IsNullOrEmpty(documentGroupName))
										break;
								}
							}
						}

						// Without a GroupRegex, the document name is set to the group name.
						if (rule.GroupRegex != null)
						{
							if (rule.NameGroupPattern != null)
							{
								if (!ReplaceRegexUsingCaptureGroupNames(application.WindowTitle, rule.GroupRegex, rule.NameGroupPattern, out documentName))
									continue;
							}
							else
							{
								Match match = Regex.Match(application.WindowTitle, rule.GroupRegex);
								if (match.Success && match.Groups.Count >= 2)
								{
									// Use the first non-empty capture group as DocumentName.
									for (int i = 1; i < match.Groups.Count; i++)
									{
										documentName = match.Groups[i].ToString().Trim();
										if (!string.IsNullOrEmpty(documentName))
											break;
									}
								}
							}
						}
						else
							documentName = documentGroupName; // Reuse document group name, as full match from regex.

						// A rule that yields an empty group name falls through to the next rule.
						// If no rule succeeds, the method returns null.
						if (!string.IsNullOrEmpty(documentGroupName))
						{
							if (jumpListRecentFileRetriever.IsEnabled) // Is in a supported application?
							{
								// ProcessId must have a value here, because Value is read
								// directly.
								var jumpListResult = jumpListRecentFileRetriever.GetRecentFilePathDocument(documentGroupName, application.ProcessId.Value);
								string actualFilePath = jumpListResult.actualFilePath;
								// The retry check in the condition below runs only when no actual
								// file path came back. An uncached result is recomputed on the
								// next call.
								result = new DocumentInfo { DocumentGroupName = documentGroupName, DocumentName = actualFilePath ?? documentName, DocumentType = "Custom Title" };

								// If we got result from jump list, cache it forever.
								// If not, do not cache to give it a chance to be resolved asynchronously.
								if (jumpListResult.hadDocument && (actualFilePath != null || recentFileCache.CheckJumpListFileRetryExceeded(allowRetry: true)))
									recentFileCache.Cache(application, result);
							}
							else
							{
								result = new DocumentInfo
								{
									DocumentGroupName = documentGroupName,
									DocumentName = documentName,
									DocumentType = "Custom Title"
								};
								// Results from applications without jump-list support are always
								// cached.
								recentFileCache.Cache(application, result);
							}

							return result;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Replaces every match of <paramref name="pattern"/> in <paramref name="windowTitle"/> with <paramref name="replacement"/>.
		/// Capture groups can be referenced by number (0 for entire match) or by name.
		/// </summary>
		/// <returns>True if at least one match to <paramref name="pattern"/> is found in <paramref name="windowTitle"/>; false otherwise.</returns>
		private bool ReplaceRegexUsingCaptureGroupNames(string windowTitle, string pattern, string replacement, out string result)
		{
			int matchCount = 0;
			// The evaluator counts matches and expands $1 or ${name} references with Match.Result.
			// For example, pattern "(?<f>\w+)\.txt" and replacement "${f}" turn "a.txt b" into "a
			// b", with matchCount equal to 1.
			result = Regex.Replace(windowTitle, pattern, m =>
			{
				matchCount++;
				return m.Result(replacement);
			});
			return matchCount != 0;
		}

		public void Dispose()
		{
			lock (thisLock)
			{
				StopWatchingChanges();
			}
		}

		private void StartWatchingChanges()
		{
			try
			{
				// Stopping any previous watcher first keeps two watchers from both raising
				// changes.
				StopWatchingChanges();
				fileWatcher = new CustomTitleFileWatcher(LocalRulesFilePath);
				fileWatcher.Changed += OnFileSystemChange;
				fileWatcher.Start();
			}
			catch (Exception ex)
			{
				// If the watcher fails, its errors are only logged. Rules still load once but are
				// not reloaded on later edits.
				ApplicationLog.WriteError(ex);
			}
		}

		private void StopWatchingChanges()
		{
			if (fileWatcher != null)
			{
				fileWatcher.Stop();
				fileWatcher.Changed -= OnFileSystemChange;
				fileWatcher = null;
			}
		}

		void OnFileSystemChange(object sender, EventArgs e)
		{
			lock (thisLock)
			{
				// Only the rules are cleared, and they reload on the next GetDocument. Results
				// already in recentFileCache are kept.
				rules = null;
			}
		}

		private static WindowRule[] ReadRules(string filePath)
		{
			try
			{
				string fileText = "";
				// If the file is absent, fileText stays empty and no rules come from it.
				IOHelper.PerformIOActionWithRetry(() =>
				                                  {
					                                  if (File.Exists(filePath))
						                                  fileText = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
				                                  });
				// The line format is process, TAB, title regex, then optional group regex,
				// name-group pattern and name pattern. Lines starting with "#" are skipped. Lines
				// with no tab, or a tab at position 0, are also dropped, so every kept line has at
				// least two fields.
				return fileText
					.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
					.Where(x => !x.StartsWith("#") && x.IndexOfAny(new[] { '\t' }) > 0)
					.Select(x =>
					{
						string[] values = x.Split('\t');

						return new WindowRule
						{
							ProcessName = values[0].Trim(),
							TitleRegex = values[1].Trim(),
							NamePattern = GetRuleField(values, 4),
							GroupRegex = GetRuleField(values, 2),
							NameGroupPattern = GetRuleField(values, 3)
						};
					})
					.ToArray();
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
				return new WindowRule[0];
			}
		}

		/// <summary>
		/// Holds one parsed rule line. A null optional field means that the column was missing or
		/// blank.
		/// </summary>
		private class WindowRule
		{
			public string ProcessName { get; set; }
			public string TitleRegex { get; set; }
			public string NamePattern { get; set; }
			public string GroupRegex { get; set; }
			public string NameGroupPattern { get; set; }
		}

		/// <summary>
		/// Returns the trimmed field, or null when the index is past the end or the field is blank.
		/// For example, with 3 values, index 3 gives null, and "  " gives null.
		/// </summary>
		internal static string GetRuleField(String[] values, int index)
		{
			int maxValue = values.Length; // Length is 1-based
			int minValue = index; // Index is 0-based

			if ((maxValue <= minValue))
				return null;

			string value = values[index];
			if (value == null)
				return null;

			string val = value.Trim();
			if (val == null) return null;

			if (!String.IsNullOrEmpty(val))
			{
				return val;
			}
			else
			{
				return null;
			}
		}
	}
}
