/*
 * Data object describing an asset version: number, total download and uncompressed sizes, entry
 * count, and paths, with Paths starting empty.
 */
using System;
using System.Collections.Generic;

namespace TelreVo
{
    public class AssetsVersionDto
    {
        public AssetsVersionDto()
        {
            this.Paths = new List<string>();
        }

        public int Version { get; set; }
        public long TotalDownloadSize { get; set; }
        public long TotalUncompressedSize { get; set; }
        public long TotalEntries { get; set; }
        public List<string> Paths { get; set; }
    }
}
