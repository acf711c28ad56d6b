/*
 * Submits an error report as a form POST to a configured endpoint and keeps a small JSON history
 * of past attempts on disk to throttle and deduplicate reports. SubmitReport makes sure the report
 * folders exist, loads the history, and asks the user before resending a description that already
 * succeeded for the same repository. It then refuses the report once today's failed or successful
 * attempts reach their daily limits. After the POST it appends one entry with the outcome, saves
 * the history trimmed to the newest entries, and returns a ReportResult. LoadLogs and SaveLogs
 * swallow their own errors, so a missing or unreadable history acts as empty.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace RenroLor.Logics.GitHub
{
    class IssueReporter
    {
        #region Fields

        /// <summary>
        /// The app setting wins when present; a missing key falls back to the built-in endpoint.
        /// </summary>
        private static readonly string ReportUrl = ConfigurationManager.AppSettings["ReportUrl"] ?? "http://api.launcher.example/launcher/report.php";

        private const string ReportFolderName = "error-reports";

        private const string LogFileName = "logs.json";

        /// <summary>
        /// Both daily limits count only entries whose date is today, so the counts start over at
        /// local midnight.
        /// </summary>
        private const int MaxFailedPerDay = 3;

        private const int MaxSuccessPerDay = 3;

        /// <summary>
        /// Entries beyond the newest 18 are dropped on save, so they no longer count for duplicate
        /// detection or the daily limits.
        /// </summary>
        private const int MaxLogCount = 18;

        #endregion

        #region Methods

        /// <summary>
        /// A null or whitespace compactDescription skips the duplicate check. A network error
        /// thrown by PostAsync reaches the caller before any entry is logged.
        /// </summary>
        public async Task<ReportResult> SubmitReport(string title, string description, string compactDescription, GitHubRepository repository, string version)
        {
            var reportRootPath = Path.Combine(MCPaths.getBaseDirectory(), ReportFolderName);

            if (!Directory.Exists(reportRootPath))
            {
                Directory.CreateDirectory(reportRootPath);
            }
            var reportRepositoryPath = Path.Combine(reportRootPath, repository.ToString());

            if (!Directory.Exists(reportRepositoryPath))
            {
                Directory.CreateDirectory(reportRepositoryPath);
            }

            // One history file in the root folder serves every repository, and each entry records
            // its own repository.
            var logs = LoadLogs(reportRootPath);

            // Blocking duplicate issues
            if (!string.IsNullOrWhiteSpace(compactDescription) && logs.Any(log => log.Repository == repository && log.CompactDescription == compactDescription && log.IsSuccessful))
            {
                // Asking user to submit anyway because already existing successful logs may be invalid
                var warningMessage = RenroLor.lang.Translate.GetTranslation("messagebox.errorreport.duplicatedissue");

                // Answering Yes falls through to the daily limits, so a confirmed duplicate can
                // still be blocked.
                if (MessageBox.Show(warningMessage, RenroLor.lang.Translate.GetTranslation("messagebox.errorreport.title"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return new ReportResult() { Type = ReportResultType.Duplicated };
            }

            // Limits error report count
            if (logs.Count(log => log.DateTime.Date == DateTime.Today && !log.IsSuccessful) >= MaxFailedPerDay)
            {
                // Blocked and duplicate outcomes add no log entry, so they never raise the daily
                // counts.
                return new ReportResult() { Type = ReportResultType.Blocked };
            }
            if (logs.Count(log => log.DateTime.Date == DateTime.Today && log.IsSuccessful) >= MaxSuccessPerDay)
            {
                return new ReportResult() { Type = ReportResultType.Blocked };
            }

            // Send report
            var client = new HttpClient();
            // Any repository value other than Velrora is sent as RenroLor.
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                {"title", title },
                {"body", description },
                {"repo",repository == GitHubRepository.Velrora? "Velrora" : "RenroLor" },
                {"version",version },
            });
            var result = await client.PostAsync(ReportUrl, content);

            var responseString = await result.Content.ReadAsStringAsync();

            // A non-success status is still logged as a failed entry and counts toward
            // MaxFailedPerDay.
            logs.Add(new ReportLog()
            {
                DateTime = DateTime.Now,
                IsSuccessful = result.IsSuccessStatusCode,
                StatusCode = result.StatusCode,
                Repository = repository,
                CompactDescription = compactDescription,
            });

            SaveLogs(reportRootPath, logs);

            return new ReportResult()
            {
                ResponseString = responseString,
                StatusCode = result.StatusCode,
                Type = result.IsSuccessStatusCode ? ReportResultType.Success : ReportResultType.Failed,
            };
        }

        /// <summary>
        /// Any read or JSON error breaks into an attached debugger and then yields an empty
        /// history, which also lifts the duplicate check and the daily limits.
        /// </summary>
        private List<ReportLog> LoadLogs(string reportRootFolder)
        {
            try
            {
                var logFilePath = Path.Combine(reportRootFolder, LogFileName);

                if (!File.Exists(logFilePath))
                {
                    return new List<ReportLog>();
                }

                // An empty file gives null, which counts as no history too.
                return JsonConvert.DeserializeObject<List<ReportLog>>(File.ReadAllText(logFilePath)) ?? new List<ReportLog>();
            }
            catch
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                return new List<ReportLog>();
            }
        }

        private void SaveLogs(string reportRootFolder, List<ReportLog> logs)
        {
            try
            {
                if (logs == null)
                {
                    logs = new List<ReportLog>();
                }

                // With 19 entries, sorting newest first keeps 18 and drops the oldest, and the
                // file is then written newest first. A list of 18 or fewer keeps its existing
                // order.
                if (logs.Count > MaxLogCount)
                {
                    logs = logs.OrderByDescending(log => log.DateTime).Take(MaxLogCount).ToList();
                }

                var logFilePath = Path.Combine(reportRootFolder, LogFileName);
                var logsJson = JsonConvert.SerializeObject(logs);

                // A write error is swallowed, so the attempt just made may not be remembered.
                File.WriteAllText(logFilePath, logsJson);
            }
            catch
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds one entry of the JSON history. StatusCode is stored as the enum name rather than its
    /// number.
    /// </summary>
    public class ReportLog
    {
        /// <summary>
        /// 오류 보고 날짜/시간
        /// </summary>
        public DateTime DateTime
        {
            get; set;
        }

        /// <summary>
        /// 오류 보고 성공 여부
        /// </summary>
        public bool IsSuccessful
        {
            get; set;
        }

        /// <summary>
        /// 오류 보고 HTTP 응답 코드
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public HttpStatusCode StatusCode
        {
            get; set;
        }

        /// <summary>
        /// 오류 보고 Repository
        /// </summary>
        public GitHubRepository Repository
        {
            get; set;
        }

        /// <summary>
        /// 오류 보고 설명 (중복 체크용)
        /// </summary>
        public string CompactDescription
        {
            get; set;
        }
    }

    /// <summary>
    /// Holds the outcome of a report. ResponseString and StatusCode are set only for Success or
    /// Failed; Duplicated and Blocked leave them null and zero.
    /// </summary>
    public class ReportResult
    {
        public ReportResultType Type
        {
            get; set;
        }

        public string ResponseString
        {
            get; set;
        }

        public HttpStatusCode StatusCode
        {
            get; set;
        }
    }
}
