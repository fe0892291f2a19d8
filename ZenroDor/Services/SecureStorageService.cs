/*
 * Keeps a small key-value store, encrypted for the current Windows user, in one file under the
 * app's local data folder. ReadAsync and WriteAsync queue operations, and a single background task
 * started by the constructor handles them one at a time. Because of this, each write's
 * read-modify-write of the whole file cannot interleave with another operation. Results and errors
 * go back through each operation's TaskCompletionSource, and Dispose stops the loop.
 */
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Windows.Storage;
using Serilog;

namespace ZenroDor.Services
{
    internal class SecureStorageService : IDisposable
    {
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Shared by callers and the background consumer. After Dispose, adding throws, because
        /// adding has been completed.
        /// </summary>
        private BlockingCollection<ISecureStoreOperation> _operations = new();
        private bool _initialized;

        public SecureStorageService()
        {
            Init();
        }

        private void Init()
        {
            // Guards against starting a second consumer loop, which would let two operations touch
            // the file at once.
            if (_initialized) return;
            _initialized = true;

            _cancellationTokenSource = new CancellationTokenSource();
            var encoding = Encoding.UTF8;
            var protectionScope = DataProtectionScope.CurrentUser;

            _ = Task.Run(async () =>
            {
                var loc = GetStoragePath();
                string fileName = Path.Combine(loc, "settings.dat");

                // Blocks until an operation arrives. The loop ends when Dispose has completed
                // adding and the queue is empty, or when the token is cancelled.
                foreach (var operation in _operations.GetConsumingEnumerable(_cancellationTokenSource.Token))
                {
                    try
                    {
                        if (operation is WriteOperation writeOperation)
                        {
                            var collection = await ReadCollectionInternal(encoding, protectionScope, fileName);
                            // Keys are compared ignoring case, so writing "Theme" replaces an
                            // entry stored as "theme". Removing before adding leaves one entry for
                            // the key.
                            collection.RemoveAll(x => x.Key.Equals(writeOperation.Key, StringComparison.CurrentCultureIgnoreCase));
                            // The value is serialized to its own JSON string, so the file holds a
                            // JSON list whose Value fields are JSON text. Each Value is decoded
                            // later with the type the reader asks for.
                            collection.Add(new EntityContainer(writeOperation.Key, JsonConvert.SerializeObject(writeOperation.Value)));
                            var toWrite = JsonConvert.SerializeObject(collection);
                            // Uses DPAPI with CurrentUser scope and no extra entropy, so only the
                            // same Windows user account can decrypt the file.
                            var encrypted = ProtectedData.Protect(encoding.GetBytes(toWrite), null, protectionScope);
                            await File.WriteAllBytesAsync(fileName, encrypted, _cancellationTokenSource.Token);
                            writeOperation.CompletionSource?.SetResult(null);
                        }
                        else if (operation is ReadOperation readOperation)
                        {
                            var collection = await ReadCollectionInternal(encoding, protectionScope, fileName);
                            var data = collection.FirstOrDefault(x =>
                                x.Key.Equals(readOperation.Key, StringComparison.CurrentCultureIgnoreCase));
                            object result = data != null ? JsonConvert.DeserializeObject(data.Value, readOperation.Type) : null;
                            readOperation.CompletionSource?.SetResult(result);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure, including decryption or JSON errors, goes to the waiting
                        // caller instead of stopping the loop.
                        operation.CompletionSource?.SetException(e);
                    }
                }
            });
        }

        private async Task<List<EntityContainer>> ReadCollectionInternal(Encoding encoding, DataProtectionScope protectionScope, string fileName)
        {
            // With no file yet the store is empty. A file containing JSON null also yields an
            // empty list.
            if (!File.Exists(fileName)) return new List<EntityContainer>();

            var encrypted = await File.ReadAllBytesAsync(fileName, _cancellationTokenSource.Token);
            var decrypted = ProtectedData.Unprotect(encrypted, null, protectionScope);
            var postJsonString = encoding.GetString(decrypted);
            return JsonConvert.DeserializeObject<List<EntityContainer>>(postJsonString) ?? new();
        }

        public async Task<T> ReadAsync<T>(string key)
        {
            try
            {
                var tcs = new TaskCompletionSource<object>();
                _operations.Add(new ReadOperation
                {
                    Key = key,
                    Type = typeof(T),
                    CompletionSource = tcs
                });

                var result = await tcs.Task;
                // A missing key gives default(T), for example false for ReadAsync<bool>.
                if (result == null) return default;

                return (T)result;
            }
            catch (Exception)
            {
                // Errors from the loop or the cast are swallowed, so a failed read looks the same
                // as a missing key.
                return default;
            }
        }

        public async Task WriteAsync(string key, object value)
        {
            var tcs = new TaskCompletionSource<object>();
            _operations.Add(new WriteOperation
            {
                Key = key,
                Value = value,
                CompletionSource = tcs
            });
            // Unlike ReadAsync, a failed write surfaces here as an exception.
            await tcs.Task;
        }

        internal interface ISecureStoreOperation
        {
            string Key { get; set; }
            TaskCompletionSource<object> CompletionSource { get; set; }
        }

        internal class WriteOperation : ISecureStoreOperation
        {
            public required object Value { get; set; }
            public required string Key { get; set; }
            public TaskCompletionSource<object> CompletionSource { get; set; }
        }

        internal class ReadOperation : ISecureStoreOperation
        {
            public required string Key { get; set; }
            public required Type Type { get; set; }
            public TaskCompletionSource<object> CompletionSource { get; set; }
        }

        internal record EntityContainer(string Key, string Value);

        private string GetStoragePath()
        {
            return ApplicationData.Current?.LocalFolder?.Path;
        }

        public void Dispose()
        {
            // Lets the loop finish once the queue drains. Cancel then interrupts any wait or file
            // I/O in progress.
            _operations.CompleteAdding();
            _cancellationTokenSource?.Cancel();
        }
    }
}
