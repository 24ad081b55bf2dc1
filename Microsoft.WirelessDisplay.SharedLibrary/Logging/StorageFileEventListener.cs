/*
 * Appends each event of the sources it is enabled on to a text file in the app's local folder,
 * one line an event (time, level, id, message), one write at a time.
 */
using System;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.Threading;
using Windows.Storage;

namespace Microsoft.WirelessDisplay.SharedLibrary.Logging
{
    public sealed class StorageFileEventListener : EventListener
    {
        private readonly string fileName;
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        private StorageFile storageFile;

        public StorageFileEventListener(string name)
        {
            this.fileName = name;
        }

        protected override async void OnEventWritten(EventWrittenEventArgs eventData)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}{4}",
                DateTime.Now, eventData.Level, eventData.EventId,
                eventData.Payload != null && eventData.Payload.Count > 0 ? eventData.Payload[0] : eventData.Message,
                Environment.NewLine);

            await this.writeLock.WaitAsync();
            try
            {
                if (this.storageFile == null)
                {
                    this.storageFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(this.fileName, CreationCollisionOption.OpenIfExists);
                }

                await FileIO.AppendTextAsync(this.storageFile, line);
            }
            catch (Exception)
            {
                // A log line that cannot be written is dropped: logging never stops the program.
            }
            finally
            {
                this.writeLock.Release();
            }
        }
    }
}
