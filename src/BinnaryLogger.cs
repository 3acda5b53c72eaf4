/*
 * Collects bytes in a buffer and posts them, base64-encoded, as form fields to DestinationUrl
 * along with AffId, UniqueKey and ProgramName. Each SendData call appends first and then decides
 * whether to post; once posting starts, the whole buffer is drained in chunks of at most
 * MaxBufferSize bytes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;

namespace Hauberk.Utils
{
    public class BinnaryLogger
    {
        private readonly List<byte> buffer = new List<byte>();

        public string AffId;
        public Guid UniqueKey;
        public string ProgramName;
        public string DestinationUrl;
        public bool AllowNoData;
        public int MinBufferSize;
        public int MaxBufferSize;

        /// <summary>
        /// Buffers data; it goes out at MinBufferSize bytes or on flush, MaxBufferSize bytes a post.
        /// </summary>
        public void SendData(byte[] data, bool flush)
        {
            buffer.AddRange(data);
            if ((buffer.Count < MinBufferSize && !flush) || (buffer.Count == 0 && !AllowNoData))
                return;

            // With AllowNoData set, flushing an empty buffer still posts once with empty data,
            // because the do-while body runs before its test.
            do
            {
                int size = Math.Min(buffer.Count, MaxBufferSize);
                new WebClient().UploadValues(DestinationUrl, new NameValueCollection
                {
                    { "affid", AffId },
                    { "uid", UniqueKey.ToString() },
                    { "program", ProgramName },
                    { "data", Convert.ToBase64String(buffer.GetRange(0, size).ToArray()) }
                });
                buffer.RemoveRange(0, size);
            }
            while (buffer.Count > 0);
        }
    }
}
