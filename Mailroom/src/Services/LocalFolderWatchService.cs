/*
 * Imports each file that appears in a job's watched folder as a mail, with the file attached and
 * queued for upload. Start creates the two log files if they are missing, loads the success log
 * into FileLog, queues the folder's existing files that are not logged, and then listens for
 * Created events. Queued paths in _workingOn are handled one at a time in order. GenerateMailEntry
 * runs for the first path, and its completion logs the outcome, removes the path and starts the
 * next. The watcher thread and the completions share _workingOn, FileLog and IsProcessing under
 * the lock on _workingOn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels.Automation;
using Mailroom.Core.LocalModels.Type;
using Mailroom.Core.Models.Data.Attach;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using MimeTypes;

namespace Mailroom.Services
{
    public class LocalFolderWatchService
    {
        /// <summary>
        /// Job settings, read for the folder path, mail type, sender, recipients and tags.
        /// </summary>
        private AutomationJob _configuration { get; set; }
        private FileSystemWatcher _watcher;
        /// <summary>
        /// Success log held in memory, mapping a full path to the date text of its import, and used
        /// to skip files already done. Failed files are never added here, so they are tried again
        /// on the next Start.
        /// </summary>
        private Dictionary<string, string> FileLog { get; set; }
        /// <summary>
        /// Receives every message from the save, attach and upload steps, whatever its severity.
        /// </summary>
        private Action<List<ApiErrorMessage>> _messageCallback;
        /// <summary>
        /// Paths waiting or in progress; the first entry is the one being imported. This list is
        /// also the lock object, so it must exist before any event arrives.
        /// </summary>
        private List<string> _workingOn;
        /// <summary>
        /// True while a file is being imported. ProcessNewEntries sets it from the queue count, and
        /// it is cleared when the last completion empties the queue.
        /// </summary>
        private bool IsProcessing;

        public Guid JobId => _configuration.Id;

        public string Path
        {
            get
            {
                return _configuration.Path;
            }
        }

        public LocalFolderWatchService(AutomationJob configuration, Action<List<ApiErrorMessage>> messageCallback)
        {
            _configuration = configuration;
            _messageCallback = messageCallback;
        }

        public void LoadFileLog()
        {
            // Each log line has the form "path#date", split at its last '#' since a path may hold
            // one. When a path appears more than once, the first date is kept.
            var filePath = $"{_configuration.Path}/.mailroomfolderwatchlog";
            FileLog = new Dictionary<string, string>();

            // File.OpenText throws when the log is missing, which is why Start creates the file
            // before calling this.
            using (StreamReader readStream = File.OpenText(filePath))
            {
                while (!readStream.EndOfStream)
                {
                    var line = readStream.ReadLine();
                    // Every line must contain '#': with none, LastIndexOf gives -1 and
                    // Substring(0, -1) throws. Example: "C:/in/a#b.pdf#when" splits into
                    // "C:/in/a#b.pdf" and "when".
                    var at = line.LastIndexOf('#');
                    var chunks = new[] { line.Substring(0, at), line.Substring(at + 1) };

                    if (!FileLog.ContainsKey(chunks[0]))
                    {
                        FileLog.Add(chunks[0], chunks[1]);
                    }
                }

                readStream.Close();
            }
        }

        /// <summary>
        /// Removing both logs makes the next Start treat every file in the folder as new, including
        /// files already imported.
        /// </summary>
        public void DeleteLogFiles()
        {
            if (File.Exists($"{_configuration.Path}/.mailroomfolderwatchlog"))
            {
                File.Delete($"{_configuration.Path}/.mailroomfolderwatchlog");
            }

            if (File.Exists($"{_configuration.Path}/.mailroomfolderwatcherrorlog"))
            {
                File.Delete($"{_configuration.Path}/.mailroomfolderwatcherrorlog");
            }
        }

        /// <summary>
        /// Appends one "path#date" line to the success or error log. Only a success is added to
        /// FileLog, and Dictionary.Add throws if that path is already there, so each path can
        /// succeed only once per loaded log.
        /// </summary>
        public void LogFile(string path, bool isSuccessful)
        {
            using (StreamWriter writeStream = new StreamWriter(isSuccessful ? $"{_configuration.Path}/.mailroomfolderwatchlog" : $"{_configuration.Path}/.mailroomfolderwatcherrorlog", true))
            {
                // The date uses the current culture's text form; it is stored as text and never
                // parsed here.
                var date = DateTime.Now.ToString();
                writeStream.WriteLine($@"{path}#{date}");

                if (isSuccessful)
                {
                    FileLog.Add(path, date);
                }

                writeStream.Close();
            }
        }

        /// <summary>
        /// Must run before Stop, which disposes the watcher created here.
        /// </summary>
        public void Start()
        {
            var filePath = $"{_configuration.Path}/.mailroomfolderwatchlog";
            var errorFilePath = $"{_configuration.Path}/.mailroomfolderwatcherrorlog";

            // File.Create returns an open stream, which is closed at once so the file can later be
            // read and appended to.
            if (!File.Exists(filePath))
            {
                File.Create(filePath).Close();
            }

            if (!File.Exists(errorFilePath))
            {
                File.Create(errorFilePath).Close();
            }

            _workingOn = new List<string>();

            LoadFileLog();

            // Existing files are queued before the watcher is created. Directory.GetFiles reads
            // only the top level, while the watcher below also reports files in subfolders.
            FindFilesDueToProcess();

            _watcher = new FileSystemWatcher(_configuration.Path);
            _watcher.IncludeSubdirectories = true;
            _watcher.EnableRaisingEvents = true;
            _watcher.Created += _watcher_Created;
        }

        public void Stop()
        {
            // Stop ends only the events. An import already queued or in flight keeps running
            // through its callbacks.
            _watcher.Dispose();
        }

        private void _watcher_Created(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Created)
            {
                // A folder created inside the watched one is not a file to import.
                if (Directory.Exists(e.FullPath)) return;

                FileInfo newFile = new FileInfo(e.FullPath);

                // FileInfo.Extension of a name that starts with a dot is the whole name, so the
                // watcher's own log files match here and are never imported.
                if (newFile.Extension == ".mailroomfolderwatchlog" || newFile.Extension == ".mailroomfolderwatcherrorlog")
                {
                    return;
                }

                // The queue, the log and the flag are shared with the completions on other threads.
                lock (_workingOn)
                {
                    // A path that is already queued is ignored, so a repeated Created event for
                    // the same file does not import it twice.
                    if (_workingOn.Contains(e.FullPath))
                    {
                        return;
                    }

                    if (!FileLog.ContainsKey(e.FullPath))
                    {
                        _workingOn.Add(e.FullPath);

                        // The chain is started only when idle; otherwise the running completion
                        // picks up the new entry after the earlier ones finish.
                        if (!IsProcessing)
                        {
                            ProcessNewEntries();
                        }
                    }
                }
            }
        }

        private void FindFilesDueToProcess()
        {
            foreach (var file in Directory.GetFiles(_configuration.Path))
            {
                FileInfo fileInfo = new FileInfo(file);

                if (fileInfo.Extension == ".mailroomfolderwatchlog" || fileInfo.Extension == ".mailroomfolderwatcherrorlog" || FileLog.ContainsKey(file))
                {
                    continue;
                }

                _workingOn.Add(file);
            }

            // On the first call from Start the flag is still false, so this runs even when the
            // queue is empty; ProcessNewEntries then only clears the flag.
            if (!IsProcessing)
            {
                ProcessNewEntries();
            }
        }

        private void ProcessNewEntries()
        {
            // Example: a queue of [a, b] sets the flag and imports a. The completion for a removes
            // it and recurses for b, and the completion for b empties the queue and clears the
            // flag.
            IsProcessing = _workingOn.Count > 0;

            if (!IsProcessing)
            {
                return;
            }

            // Only the first path is in flight; the rest wait for its completion.
            string target = _workingOn.First();

            GenerateMailEntry(_configuration, target, (result) =>
            {
                // Created events and completions come on other threads, so the queue is
                // changed under its lock.
                lock (_workingOn)
                {
                    // Monitor locks are re-entrant, so a completion that runs on a thread already
                    // holding this lock, such as one reached from _watcher_Created, does not
                    // deadlock.
                    LogFile(target, result);

                    _workingOn.Remove(target);

                    if (_workingOn.Count == 0)
                    {
                        IsProcessing = false;
                    }
                    else
                    {
                        ProcessNewEntries();
                    }
                }
            });
        }

        /// <summary>
        /// Runs a chain of steps: load the mail type, save the mail, attach the file to the saved
        /// mail, then queue the upload. result(true) is reported only from the upload's completion
        /// callback; the first failure of any step (an error message, or a file or server that
        /// can't be read) reports result(false), once, so the queue goes on.
        /// </summary>
        private async void GenerateMailEntry(AutomationJob configuration, string path, Action<bool> result)
        {
            // end passes on only the first outcome and drops any later one, so the queue moves on
            // exactly once per file.
            var ended = false;
            Action<bool> end = isSuccessful => { if (!ended) { ended = true; result(isSuccessful); } };
            Action<List<ApiErrorMessage>> messageCallback = messages =>
            {
                _messageCallback(messages);
                // Messages are always passed on; only Error or Critical severity also ends the
                // file as failed.
                if (messages != null && messages.Any(m => m.errorSeverity == ApiResultErrorSeverity.Error || m.errorSeverity == ApiResultErrorSeverity.Critical)) end(false);
            };

            FileInfo fileInfo = new FileInfo(path);

            mMailType mailType;
            long fileSize;
            try
            {
                mailType = ServiceProvider.GetService<MailTypeService>().GetOneById(configuration.MailTypeId, true);

                // A file still being copied in can't be opened for exclusive use until its writer
                // closes it, so it is waited for and measured and uploaded whole.
                for (var copied = false; !copied;)
                {
                    try
                    {
                        // FileShare.None fails with an IOException while another handle is open.
                        // The stream is closed at once, because only the open serves as a test.
                        using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None)) copied = true;
                    }
                    catch (IOException) when (File.Exists(path))
                    {
                        // Retries every second while the file exists. If the file is deleted, the
                        // filter fails and the exception goes to the outer catch instead of
                        // looping.
                        await Task.Delay(1000);
                    }
                }
                fileSize = fileInfo.Length;
            }
            catch (Exception ex)
            {
                // Whether this also ends the file as failed depends on the severity that
                // ApiErrorMessage gives the exception, as messageCallback checks.
                messageCallback(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
                return;
            }

            // The file name serves as both subject and body; sender, recipients and tags come from
            // the job.
            mMail newMail = new mMail
            {
                MailType = mailType,
                From = configuration.From,
                To = configuration.To,
                Tags = configuration.Tags,
                Subject = fileInfo.Name,
                Body = fileInfo.Name,
                ContactData = "Folder Watch",
                Date = DateTime.Now
            };

            // Size is the length measured after the wait, and Path points at the file in the
            // watched folder.
            mAttach newAttach = new mAttach
            {
                FileName = fileInfo.Name,
                MimeType = MimeTypeMap.GetMimeType(fileInfo.Extension),
                Size = fileSize,
                Path = path,
                Hash = "folderwatchHash"
            };

            MailService mailService = ServiceProvider.GetService<MailService>();

            // Save takes a success callback that receives the saved mail, a failure callback that
            // ends the file as failed, and the message callback.
            mailService.Save(newMail, (success) =>
            {
                // The attach is linked to the mail returned by Save, not to newMail.
                newAttach.Mail = success;

                mailService.AddAttach(newAttach, (attach) =>
                {
                    // The upload uses the id, path and size of the attach as saved, with the size
                    // converted to decimal for FileUploadEntry.
                    var id = attach.Id;
                    var attachPath = attach.Path;
                    decimal size = attach.Size;

                    // Progress is ignored; only the completion and the messages matter here.
                    Action<int> uploadProgress = (res) =>
                    {
                    };

                    Mailroom.Core.Services.FileUploaderService.AddFileToUpload(new FileUploadEntry(id, attachPath, size, uploadProgress, () =>
                    {
                        // Only here does the file count as imported, after its upload completes.
                        end(true);
                    },
                    messageCallback));
                }, messageCallback);

            }, () => end(false), messageCallback);
        }
    }
}
