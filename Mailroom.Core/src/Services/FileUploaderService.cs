/*
 * Queues files and uploads them one after another, handing each to AttachService.PostAttach and
 * starting the next only when the previous upload reports done, or when its stream cannot be
 * opened. A shared lock guards the queue and the uploading flag, which together decide whether a
 * new entry starts a chain or waits for the running one. Progress goes to the entry's own callback
 * and to any callback registered for the same attachment Id, so a view opened later can follow an
 * upload already under way.
 */
using Mailroom.Core.Models.System;
using Mailroom.Core.Services.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace Mailroom.Core.Services
{
    /// <summary>
    /// A file waiting for upload to the attachment Id, read from a path or from bytes in memory.
    /// </summary>
    public class FileUploadEntry
    {
        public Guid Id { get; }
        public string Path { get; }
        public decimal Size { get; }
        public byte[] Data { get; }
        public Action<int> ProgressCallback { get; }
        public Action DoneCallback { get; }
        public Action<List<ApiErrorMessage>> MessagesCallback { get; }

        public FileUploadEntry(Guid id, string path, decimal size, Action<int> progressCallback, Action doneCallback, Action<List<ApiErrorMessage>> messagesCallback)
        {
            Id = id;
            Path = path;
            Size = size;
            ProgressCallback = progressCallback;
            DoneCallback = doneCallback;
            MessagesCallback = messagesCallback;
        }

        /// <summary>
        /// Size comes from the array length and Path stays null; a null array throws here before
        /// anything is stored.
        /// </summary>
        public FileUploadEntry(Guid id, byte[] data, Action<int> progressCallback, Action doneCallback, Action<List<ApiErrorMessage>> messagesCallback)
            : this(id, null, data.Length, progressCallback, doneCallback, messagesCallback)
        {
            Data = data;
        }

        public Stream OpenStream()
        {
            // Data takes precedence, so an entry built from bytes never touches the file system.
            return Data != null ? new MemoryStream(Data) : File.OpenRead(Path);
        }
    }

    /// <summary>
    /// Uploads queued files one at a time through AttachService.PostAttach. Views that show an
    /// attachment register for its progress by attachment Id.
    /// </summary>
    public static class FileUploaderService
    {
        private static readonly object sync = new object();
        private static readonly Queue<FileUploadEntry> queue = new Queue<FileUploadEntry>();
        private static bool uploading;

        public static ConcurrentDictionary<Guid, Action<int>> ProgressCallbackRegister { get; } = new ConcurrentDictionary<Guid, Action<int>>();

        public static void RegisterProgressCallback(Guid attachId, Action<int> progressCallback)
        {
            // The indexer replaces any earlier callback for the same Id, so only the latest
            // registered view is told.
            ProgressCallbackRegister[attachId] = progressCallback;
        }

        public static void AddFileToUpload(FileUploadEntry entry)
        {
            lock (sync)
            {
                queue.Enqueue(entry);
                // A running chain reaches this entry on its own, so only the call that flips
                // uploading from false starts UploadNext, and it does so after leaving the lock.
                if (uploading) return;
                uploading = true;
            }
            UploadNext();
        }

        private static void UploadNext()
        {
            FileUploadEntry entry;
            lock (sync)
            {
                if (queue.Count == 0)
                {
                    uploading = false;
                    return;
                }
                entry = queue.Dequeue();
            }

            Stream stream;
            try
            {
                stream = entry.OpenStream();
            }
            catch (Exception ex)
            {
                entry.MessagesCallback?.Invoke(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
                // A file that cannot be opened is reported through its messages callback and
                // skipped, and the queue moves on.
                UploadNext();
                return;
            }

            new AttachService().PostAttach(entry.Id, stream, progress =>
            {
                entry.ProgressCallback?.Invoke(progress);
                if (ProgressCallbackRegister.TryGetValue(entry.Id, out var registered))
                {
                    registered(progress);
                }
            }, done =>
            {
                stream.Dispose();
                if (done)
                {
                    // The registration is dropped only after a successful upload; after a failed
                    // one it stays, and the next entry starts anyway.
                    ProgressCallbackRegister.TryRemove(entry.Id, out _);
                    entry.DoneCallback?.Invoke();
                }
                UploadNext();
            }, messages => entry.MessagesCallback?.Invoke(messages));
        }
    }
}
