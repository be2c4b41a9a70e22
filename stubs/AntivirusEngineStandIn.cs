// Stand-in for the antivirus engine, a host that can't be had: finds the EICAR test string and scans ZIP archives.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Enterprise.Common;
using Enterprise.Common.Text;
using Enterprise.Common.Threading;

namespace Enterprise.AmPDK.Interfaces
{
    public sealed class AntivirusEngineStandIn : IAntivirusScanner
    {
        private const string EicarThreatName = "EICAR-Test-File";
        private const string MacrosEntryName = "vbaProject.bin";
        private static readonly byte[] Eicar = Encoding.ASCII.GetBytes(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");
        private static readonly byte[] ZipSignature = { 0x50, 0x4B, 0x03, 0x04 };
        private static readonly ConcurrentMemoizer<string, Regex> MaskRegexes = new ConcurrentMemoizer<string, Regex>();

        public void Scan(Stream stream, ScanObjectDescriptor scanObjectDescriptor, AntivirusScanningParameters scanningParameters, ContentFilteringScanningParameters contentFilteringParameters, IAntivirusEngineResultBuilder resultBuilder)
        {
            var session = new ScanSession(scanningParameters, contentFilteringParameters, resultBuilder);
            stream.Position = 0;
            session.ScanObject(string.Empty, string.Empty, 0, false, () => ReadAll(stream), stream);
        }

        private static byte[] ReadAll(Stream stream)
        {
            var content = new MemoryStream();
            stream.CopyTo(content);
            return content.ToArray();
        }

        private static byte[] ReadEntry(ZipArchiveEntry entry)
        {
            using (var entryStream = entry.Open())
            {
                return ReadAll(entryStream);
            }
        }

        private static bool IsMatch(string mask, string name)
        {
            return MaskRegexes.GetValue(mask, () => WildcardPatternFactory.Create(mask, WildcardPatternMatching.WholeString, true, false)).IsMatch(name);
        }

        private sealed class ScanSession
        {
            private readonly AntivirusScanningParameters _scanningParameters;
            private readonly ContentFilteringScanningParameters _contentFilteringParameters;
            private readonly IAntivirusEngineResultBuilder _resultBuilder;
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

            public ScanSession(AntivirusScanningParameters scanningParameters, ContentFilteringScanningParameters contentFilteringParameters, IAntivirusEngineResultBuilder resultBuilder)
            {
                _scanningParameters = scanningParameters;
                _contentFilteringParameters = contentFilteringParameters;
                _resultBuilder = resultBuilder;
            }

            public bool ScanObject(string name, string ownName, int depth, bool isEncrypted, Func<byte[]> readContent, Stream rootStream)
            {
                if (_stopwatch.Elapsed >= _scanningParameters.TimeOut)
                {
                    _resultBuilder.OnTimeout(name);
                    return false;
                }

                if (_scanningParameters.ExcludeMasks.Any(mask => IsMatch(mask, ownName)))
                {
                    return true;
                }

                byte[] content;
                ZipArchive archive;
                try
                {
                    content = isEncrypted ? new byte[0] : readContent();
                    var opensAsArchive = _scanningParameters.ScanArchives
                                         && content.AsSpan().StartsWith(ZipSignature)
                                         && (!_scanningParameters.UseMaxDepth || depth < _scanningParameters.MaxDepth);
                    archive = opensAsArchive ? new ZipArchive(new MemoryStream(content)) : null;
                }
                catch (InvalidDataException)
                {
                    _resultBuilder.OnError(name);
                    return true;
                }

                if (depth > 0 || _contentFilteringParameters.CheckRootObject)
                {
                    var formatId = content.Length < 4 ? 0 : BinaryPrimitives.ReadUInt32LittleEndian(content);
                    var action = FilterContent(name, ownName, formatId, archive, isEncrypted).FirstOrDefault(detectAction => detectAction != ContentFilteringDetectAction.None);
                    if (action == ContentFilteringDetectAction.Delete)
                    {
                        _resultBuilder.OnDeleted(name);
                    }
                    if (action != ContentFilteringDetectAction.None)
                    {
                        return true;
                    }
                }

                if (archive != null)
                {
                    return archive.Entries
                        .Where(entry => entry.Name.Length > 0)
                        .All(entry => ScanObject(name + "//" + entry.FullName, entry.FullName, depth + 1, entry.IsEncrypted, () => ReadEntry(entry), null));
                }

                var eicarPositions = FindEicar(content).ToArray();
                if (eicarPositions.Any())
                {
                    _resultBuilder.OnDetected(name, ownName, new ThreatInfo { ThreatName = EicarThreatName });
                    if (rootStream != null && rootStream.CanWrite && _scanningParameters.CleaningMode == CleaningMode.TreateOnly)
                    {
                        var spaces = Enumerable.Repeat((byte)' ', Eicar.Length).ToArray();
                        foreach (var position in eicarPositions)
                        {
                            rootStream.Position = position;
                            rootStream.Write(spaces, 0, spaces.Length);
                        }
                        rootStream.Flush();
                        _resultBuilder.OnDisinfected(name);
                    }
                }

                return true;
            }

            private IEnumerable<ContentFilteringDetectAction> FilterContent(string name, string ownName, uint formatId, ZipArchive archive, bool isEncrypted)
            {
                foreach (var mask in _contentFilteringParameters.Masks.Where(mask => IsMatch(mask, ownName)))
                {
                    yield return _resultBuilder.OnDetectedByMask(name, ownName, mask, formatId);
                }
                if (_contentFilteringParameters.FormatIds.Contains(formatId))
                {
                    yield return _resultBuilder.OnDetectedByFormat(name, ownName, formatId);
                }
                if (_contentFilteringParameters.DetectDocumentsWithMacros && archive != null && archive.Entries.Any(entry => entry.Name.EqualsIgnoreCase(MacrosEntryName)))
                {
                    yield return _resultBuilder.OnDocumentWithMacrosDetected(name, ownName, formatId);
                }
                if (_contentFilteringParameters.DetectPasswordProtected && isEncrypted)
                {
                    yield return _resultBuilder.OnPasswordProtected(name, ownName, formatId);
                }
            }

            private static IEnumerable<int> FindEicar(byte[] content)
            {
                for (var start = 0;;)
                {
                    var found = content.AsSpan(start).IndexOf(Eicar);
                    if (found < 0)
                    {
                        yield break;
                    }
                    yield return start + found;
                    start += found + Eicar.Length;
                }
            }
        }
    }
}
