/*
 * These helpers build the test inputs: the EICAR bytes, scanning parameters that vary only in
 * timeout, ASCII text, uncompressed zip archives, a way to flag a zip entry as encrypted, and
 * content-filtering rules with empty exclusions.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Enterprise.AmPDK.Interfaces;

namespace Enterprise.Scanning.Antivirus.Tests
{
    internal static class TestData
    {
        /// <summary>
        /// The standard EICAR test string, which scanners detect as a threat although it is
        /// harmless.
        /// </summary>
        public static readonly byte[] Eicar = Encoding.ASCII.GetBytes(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");

        public static AntivirusScanningParameters Parameters(TimeSpan timeOut)
        {
            // All settings stay fixed so tests differ only by the timeout.
            return new AntivirusScanningParameters(CleaningMode.TreateOnly, true, timeOut, TimeSpan.Zero, false, 0, false, new string[0]);
        }

        public static byte[] Text(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        public static byte[] Zip(params (string Name, byte[] Content)[] entries)
        {
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (var entry in entries)
                {
                    // Stored uncompressed, so each entry's bytes appear unchanged inside the
                    // archive.
                    using (var entryStream = archive.CreateEntry(entry.Name, CompressionLevel.NoCompression).Open())
                    {
                        entryStream.Write(entry.Content);
                    }
                }
            }
            // The archive is disposed first because ZipArchive writes its central directory only
            // then; leaveOpen keeps the stream usable.
            return zip.ToArray();
        }

        public static void MarkLastEntryEncrypted(byte[] zip)
        {
            // 0x50 0x4B 0x01 0x02 is the ZIP central directory header signature, and the last
            // match belongs to the last entry.
            var lastCentralDirectoryHeader = zip.AsSpan().LastIndexOf(new byte[] { 0x50, 0x4B, 0x01, 0x02 });
            // Offset 8 in that header is the general-purpose flag field, whose bit 0 marks the
            // entry encrypted; the local header is left unchanged.
            zip[lastCentralDirectoryHeader + 8] |= 1;
        }

        public static ContentFilteringPerRuleParameters Rule(bool deleteDetectedObject, params string[] fileMasks)
        {
            // Each call gets a fresh rule id, and format ids and exclusions start empty for tests
            // to set.
            return new ContentFilteringPerRuleParameters
                   {
                       RuleId = Guid.NewGuid(),
                       DeleteDetectedObject = deleteDetectedObject,
                       FileMasks = fileMasks,
                       FormatIds = new uint[0],
                       ExcludedFileMasks = new string[0],
                       ExcludedFormatIds = new uint[0]
                   };
        }
    }
}
