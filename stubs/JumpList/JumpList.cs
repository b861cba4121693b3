// Stand-in for the jump-list library Plugins.CustomTitle uses (not served by the registry): reads the DestList stream of
// *.automaticDestinations-ms files (OLE compound files) through OpenMcdf. Only the members Plugins.CustomTitle calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JumpList.Automatic;
using OpenMcdf;

namespace JumpList
{
    public static class JumpList
    {
        public static AutomaticDestination LoadAutoJumplist(string path) => new AutomaticDestination(path);
    }
}

namespace JumpList.Automatic
{
    public class AppIdInfo
    {
        public AppIdInfo(string appId) => AppId = appId;

        public string AppId { get; }
    }

    public class DestListEntry
    {
        public DestListEntry(string path, DateTimeOffset lastModified)
        {
            Path = path;
            LastModified = lastModified;
        }

        public string Path { get; }
        public DateTimeOffset LastModified { get; }
    }

    public class AutomaticDestination
    {
        private const int HeaderSize = 32;
        private const int EntryLastModifiedOffset = 96;

        public AutomaticDestination(string sourceFile)
        {
            SourceFile = sourceFile;
            AppId = new AppIdInfo(Path.GetFileNameWithoutExtension(sourceFile));
            using var root = RootStorage.OpenRead(sourceFile);
            using var reader = new BinaryReader(root.OpenStream("DestList"));
            var version = reader.ReadInt32();
            var count = reader.ReadInt32();
            reader.ReadBytes(HeaderSize - 8);
            for (var i = 0; i < count; i++)
            {
                reader.ReadBytes(EntryLastModifiedOffset); // checksum, object ids, host name, entry number, access count
                var lastModified = DateTimeOffset.FromFileTime(reader.ReadInt64());
                reader.ReadBytes(version >= 3 ? 24 : 8); // pin status and counters; longer since Windows 10
                var path = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
                if (version >= 3)
                    reader.ReadInt32();
                DestListEntries.Add(new DestListEntry(path, lastModified));
            }
        }

        public string SourceFile { get; }
        public AppIdInfo AppId { get; }
        public List<DestListEntry> DestListEntries { get; } = new List<DestListEntry>();
    }
}
