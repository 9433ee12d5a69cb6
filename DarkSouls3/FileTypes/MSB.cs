/*
 * Parses a map layout stream into typed arrays of models, events, points, routes, layers, parts,
 * part poses and bone name strings. Deserialize checks a four-byte signature and then follows a
 * chain of section headers. Each header holds a table of 64-bit offsets, measured from the
 * position where the map starts, plus the offset of the next header. Headers are matched to record
 * classes by the name string their first offset points to. Each section reader then seeks to every
 * remaining offset and lets the record class read itself, so the order of records in the file does
 * not matter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DarkSouls3.DataTypes;
using DarkSouls3.Exceptions;
using DarkSouls3.Extensions;

namespace DarkSouls3.FileTypes
{
    /// <summary>
    /// When Deserialize returns without throwing, all eight arrays are set, because a missing
    /// section throws before any later section is read. A section with a single offset yields an
    /// empty array, not null.
    /// </summary>
    public class MSB : Deserializable<MSB>
    {
        public const string Extension = ".msb";
        /// <summary>
        /// Compared as ASCII text against the first four bytes read; a stream holding fewer bytes
        /// returns a shorter array and so fails the comparison.
        /// </summary>
        internal static readonly byte[] Signature = new ASCIIEncoding().GetBytes("MSB ");

        /// <summary>
        /// Each array holds one element per record offset in its section, which is the section's
        /// offset count minus one, kept in file order.
        /// </summary>
        public MSB_ModelParamSt[] Models;
        public MSB_EventParamSt[] Events;
        public MSB_PointParamSt[] Points;
        public MSB_RouteParamSt[] Routes;
        public MSB_LayerParamSt[] Layers;
        public MSB_PartsParamSt[] Parts;
        public MSB_MapstudioPartsPoseSt[] MapstudioPartsPoses;
        public MSB_MapstudioBoneNameString[] MapstudioBoneNameStrings;

        protected override void Deserialize(BinaryReader reader)
        {
            // Every section and record offset in the file is added to this start position, so the
            // map may sit inside a larger stream.
            var rootPos = reader.BaseStream.Position;
            byte[] sigData = reader.ReadBytes(Signature.Length);
            if (Encoding.ASCII.GetString(sigData) != Encoding.ASCII.GetString(Signature))
            {
                throw new FileFormatException("Invalid MSB Signature");
            }

            // Skips the 12 bytes after the signature, so the first section header is read at start
            // + 16.
            reader.BaseStream.Seek(12, SeekOrigin.Current);

            var headers = new List<MSB_SectionHeader>();
            var visitedHeaderOffsets = new HashSet<long>();
            long nextSt = 0;
            // Reads headers as a linked list: the first at the current position, each later one at
            // start plus the previous header's next offset, stopping when that offset is zero. The
            // set records each followed offset, so a cycle in the chain throws the first time a
            // followed offset repeats, instead of reading forever.
            do
            {
                if (nextSt != 0)
                {
                    if (!visitedHeaderOffsets.Add(nextSt))
                    {
                        throw new FileFormatException("MSB Section Headers Form A Loop");
                    }
                    reader.BaseStream.Seek(rootPos + nextSt, SeekOrigin.Begin);
                }
                headers.Add(ReadSectionHeader(reader, rootPos, out nextSt));
            } while (nextSt != 0);

            // Sections are looked up by name in this fixed order, whatever their order in the
            // file. A missing one throws, and a header whose name matches none of these is read
            // but ignored.
            ReadSection(MSB_ModelParamSt.StructureName, headers, ReadModelSection, reader, rootPos);
            ReadSection(MSB_EventParamSt.StructureName, headers, ReadEventSection, reader, rootPos);
            ReadSection(MSB_PointParamSt.StructureName, headers, ReadPointSection, reader, rootPos);
            ReadSection(MSB_RouteParamSt.StructureName, headers, ReadRouteSection, reader, rootPos);
            ReadSection(MSB_LayerParamSt.StructureName, headers, ReadLayerSection, reader, rootPos);
            ReadSection(MSB_PartsParamSt.StructureName, headers, ReadPartsSection, reader, rootPos);
            ReadSection(MSB_MapstudioPartsPoseSt.StructureName, headers, ReadMapstudioPartsPoseSection, reader, rootPos);
            ReadSection(MSB_MapstudioBoneNameString.StructureName, headers, ReadMapstudioBoneNameStringSection, reader, rootPos);
        }

        /// <summary>
        /// Finds the header whose name equals structureName and hands it to the given reader, which
        /// fills its own array field.
        /// </summary>
        private void ReadSection(string structureName, IEnumerable<MSB_SectionHeader> allHeaders, Action<MSB_SectionHeader, BinaryReader, long> readSectionDelegate, BinaryReader reader, long rootPos)
        {
            MSB_SectionHeader header = GetSectionHeader(structureName, allHeaders);
            if (header == null)
            {
                throw new FileFormatException($"MSB Missing {structureName} Section");
            }
            readSectionDelegate(header, reader, rootPos);
        }

        /// <summary>
        /// Reads one header at the current position: 4 skipped bytes, an entry count, that many
        /// 64-bit offsets, then the 64-bit offset of the next header, where zero ends the chain.
        /// The name string at the first offset is read last, so the stream is left at that string
        /// rather than after the header, and callers must seek before reading anything else.
        /// </summary>
        private MSB_SectionHeader ReadSectionHeader(BinaryReader reader, long rootPos, out long nextStOffset)
        {
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            int entries = reader.ReadInt32();
            long remainingBytes = reader.BaseStream.Length - reader.BaseStream.Position;
            // Rejects counts below one, because offset 0 is needed for the name. Also rejects
            // counts whose offsets plus the trailing next-header offset cannot fit in the rest of
            // the stream. Example: with 40 bytes left after the count, (40 - 8) / 8 = 4 offsets at
            // most.
            if (entries < 1 || entries > (remainingBytes - 8) / 8)
            {
                throw new FileFormatException("Invalid MSB Section Entry Count");
            }
            var entryOffsets = new long[entries];
            for (int i = 0; i < entries; i++)
            {
                entryOffsets[i] = reader.ReadInt64();
            }
            long nextHeaderOffset = reader.ReadInt64();
            reader.BaseStream.Seek(rootPos + entryOffsets[0], SeekOrigin.Begin);
            var structureName = reader.ReadWStrFromHere();

            nextStOffset = nextHeaderOffset;
            return new MSB_SectionHeader
            {
                StructureName = structureName,
                EntryOffsets = entryOffsets
            };
        }

        /// <summary>
        /// Linear scan returning the first header with an exact, case-sensitive name match, or null
        /// when none matches. Any later header with a duplicate name is never used.
        /// </summary>
        private MSB_SectionHeader GetSectionHeader(string structureName, IEnumerable<MSB_SectionHeader> allHeaders)
        {
            foreach (var header in allHeaders)
            {
                if (header.StructureName == structureName)
                {
                    return header;
                }
            }

            return null;
        }

        /// <summary>
        /// Offset 0 is the section name, so records start at index 1 and land one slot lower.
        /// Example: offsets [n, a, b, c] give three models read from start+a, start+b and start+c.
        /// Each read seeks absolutely, so where the previous record left the stream does not
        /// matter.
        /// </summary>
        private void ReadModelSection(MSB_SectionHeader header, BinaryReader reader, long rootPos)
        {
            Models = new MSB_ModelParamSt[header.EntryOffsets.Length - 1];
            for (int i = 1; i < header.EntryOffsets.Length; i++)
            {
                var entryOffset = header.EntryOffsets[i];
                var entry = new MSB_ModelParamSt();
                Models[i - 1] = entry;

                reader.BaseStream.Seek(rootPos + entryOffset, SeekOrigin.Begin);
                entry.Deserialize(reader);
            }
        }

        /// <summary>
        /// Same index shift as the model reader: offset 0 names the section and is skipped.
        /// </summary>
        private void ReadEventSection(MSB_SectionHeader header, BinaryReader reader, long rootPos)
        {
            Events = new MSB_EventParamSt[header.EntryOffsets.Length - 1];
            for (int i = 1; i < header.EntryOffsets.Length; i++)
            {
                var entryOffset = header.EntryOffsets[i];
                var entry = new MSB_EventParamSt();
                Events[i - 1] = entry;

                reader.BaseStream.Seek(rootPos + entryOffset, SeekOrigin.Begin);
                entry.Deserialize(reader);
            }
        }

        private void ReadPointSection(MSB_SectionHeader header, BinaryReader reader, long rootPos)
        {
            Points = new MSB_PointParamSt[header.EntryOffsets.Length - 1];
            for (int i = 1; i < header.EntryOffsets.Length; i++)
            {
                var entryOffset = header.EntryOffsets[i];
                var entry = new MSB_PointParamSt();
                Points[i - 1] = entry;

                reader.BaseStream.Seek(rootPos + entryOffset, SeekOrigin.Begin);
                entry.Deserialize(reader);
            }
        }

        /// <summary>
        /// Route records read nothing, so this only sizes the array and fills it with
        /// default-constructed entries.
        /// </summary>
        private void ReadRouteSection(MSB_SectionHeader header, BinaryReader reader, long rootPos)
        {
            Routes = new MSB_RouteParamSt[header.EntryOffsets.Length - 1];
            for (int i = 1; i < header.EntryOffsets.Length; i++)
            {
                var entryOffset = header.EntryOffsets[i];
                var entry = new MSB_RouteParamSt();
                Routes[i - 1] = entry;

                reader.BaseStream.Seek(rootPos + entryOffset, SeekOrigin.Begin);
                entry.Deserialize(reader);
            }
        }

        /// <summary>
        /// As with routes, layer entries carry no data beyond their count and position.
        /// </summary>
        private void ReadLayerSection(MSB_SectionHeader header, BinaryReader reader, long rootPos)
        {
            Layers = new MSB_LayerParamSt[header.EntryOffsets.Length - 1];
            for (int i = 1; i < header.EntryOffsets.Length; i++)
            {
                var entryOffset = header.EntryOffsets[i];
                var entry = new MSB_LayerParamSt();
                Layers[i - 1] = entry;

                reader.BaseStream.Seek(rootPos + entryOffset, SeekOrigin.Begin);
                entry.Deserialize(reader);
            }
        }

        /// <summary>
        /// Part records are sized and placed the same way; the seek before each record also
        /// discards the 124 trailing bytes the part reader skips.
        /// </summary>
        private void ReadPartsSection(MSB_SectionHeader header, BinaryReader reader, long rootPos)
        {
            Parts = new MSB_PartsParamSt[header.EntryOffsets.Length - 1];
            for (int i = 1; i < header.EntryOffsets.Length; i++)
            {
                var entryOffset = header.EntryOffsets[i];
                var entry = new MSB_PartsParamSt();
                Parts[i - 1] = entry;

                reader.BaseStream.Seek(rootPos + entryOffset, SeekOrigin.Begin);
                entry.Deserialize(reader);
            }
        }

        /// <summary>
        /// Pose and bone-name records also read nothing, so only their counts come from the file.
        /// </summary>
        private void ReadMapstudioPartsPoseSection(MSB_SectionHeader header, BinaryReader reader, long rootPos)
        {
            MapstudioPartsPoses = new MSB_MapstudioPartsPoseSt[header.EntryOffsets.Length - 1];
            for (int i = 1; i < header.EntryOffsets.Length; i++)
            {
                var entryOffset = header.EntryOffsets[i];
                var entry = new MSB_MapstudioPartsPoseSt();
                MapstudioPartsPoses[i - 1] = entry;

                reader.BaseStream.Seek(rootPos + entryOffset, SeekOrigin.Begin);
                entry.Deserialize(reader);
            }
        }

        private void ReadMapstudioBoneNameStringSection(MSB_SectionHeader header, BinaryReader reader, long rootPos)
        {
            MapstudioBoneNameStrings = new MSB_MapstudioBoneNameString[header.EntryOffsets.Length - 1];
            for (int i = 1; i < header.EntryOffsets.Length; i++)
            {
                var entryOffset = header.EntryOffsets[i];
                var entry = new MSB_MapstudioBoneNameString();
                MapstudioBoneNameStrings[i - 1] = entry;

                reader.BaseStream.Seek(rootPos + entryOffset, SeekOrigin.Begin);
                entry.Deserialize(reader);
            }
        }

        /// <summary>
        /// Result of ReadSectionHeader: the name read at the first offset, plus all offsets,
        /// including that first one.
        /// </summary>
        private class MSB_SectionHeader
        {
            internal string StructureName;
            internal long[] EntryOffsets;
        }
    }

    /// <summary>
    /// One event record: name, ID and type from the record itself, plus a point index read from a
    /// separate data block that the record points to.
    /// </summary>
    public class MSB_EventParamSt
    {
        /// <summary>
        /// File values are cast without checks, so a number not listed here is kept as an unnamed
        /// enum value.
        /// </summary>
        public enum EventType
        {
            PointLight = 0,
            Audio = 1,
            ParticleEffects = 2,
            Wind = 3,
            Treasure = 4,
            BloodMagicCharacter = 6,
            Interactable = 7,
            ResurrectionEvent = 8,
            NavimeshHelper = 10,
            WalkRoute = 14
        }
        internal const string StructureName = "EVENT_PARAM_ST";
        public string Name;
        public int ID;
        public EventType Type;
        public int PointIndex;

        internal MSB_EventParamSt() { }

        /// <summary>
        /// Expects the stream at the record's start, and names are resolved against that same
        /// position. After the type it skips 8 bytes, then reads the data block offset and a second
        /// 64-bit value that is not kept.
        /// </summary>
        internal void Deserialize(BinaryReader reader)
        {
            var rootPos = reader.BaseStream.Position;
            Name = reader.ReadWStrFromAddress(rootPos);
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            ID = reader.ReadInt32();
            Type = (EventType)reader.ReadInt32();
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            var eventDataOffset = reader.ReadInt64();
            var unkOffset_0 = reader.ReadInt64();

            // Save our current position, seek to the special data
            var currentPos = reader.BaseStream.Position;
            // The data block offset is relative to the record start, not to the map start.
            reader.BaseStream.Position = rootPos + eventDataOffset;

            // Inside the data block, the point index follows 4 skipped bytes.
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            PointIndex = reader.ReadInt32();
            reader.BaseStream.Seek(8, SeekOrigin.Current);

            // Return to the close return position in the stream
            reader.BaseStream.Position = currentPos;
        }
    }

    // This structure appears to be unused
    public class MSB_LayerParamSt
    {
        internal const string StructureName = "LAYER_PARAM_ST";
        internal MSB_LayerParamSt() { }
        internal void Deserialize(BinaryReader reader) { }
    }

    // This structure appears to be unused
    public class MSB_MapstudioBoneNameString
    {
        internal const string StructureName = "MAPSTUDIO_BONE_NAME_STRING";
        internal MSB_MapstudioBoneNameString() { }

        internal void Deserialize(BinaryReader reader) { }
    }

    // This structure appears to be unused
    public class MSB_MapstudioPartsPoseSt
    {
        internal const string StructureName = "MAPSTUDIO_PARTS_POSE_ST";
        internal MSB_MapstudioPartsPoseSt() { }


        internal void Deserialize(BinaryReader reader) { }
    }

    /// <summary>
    /// One model record: a name, a type and a second string, with the remaining fields skipped.
    /// </summary>
    public class MSB_ModelParamSt
    {
        /// <summary>
        /// Unlisted type numbers pass through the cast unchanged, as with events.
        /// </summary>
        public enum ModelType
        {
            MapPiece = 0,
            Object = 1,
            Entity = 2,
            Collision = 5,
            Navimesh = 6
        }
        internal const string StructureName = "MODEL_PARAM_ST";
        public string Name;
        public ModelType Type;
        public string SibFilename;

        internal MSB_ModelParamSt() { }

        /// <summary>
        /// Both strings are read relative to the record's start. After the second string it skips 4
        /// bytes, reads and discards an int, and skips 12 more bytes.
        /// </summary>
        internal void Deserialize(BinaryReader reader)
        {
            var rootPos = reader.BaseStream.Position;
            Name = reader.ReadWStrFromAddress(rootPos);
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            Type = (ModelType)reader.ReadInt32();
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            SibFilename = reader.ReadWStrFromAddress(rootPos);
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            reader.ReadInt32();
            reader.BaseStream.Seek(12, SeekOrigin.Current);
        }
    }

    /// <summary>
    /// One part record. ModelIndex is stored as read, with no range check against Models.
    /// </summary>
    public class MSB_PartsParamSt
    {
        /// <summary>
        /// Unlisted numbers are kept as raw enum values.
        /// </summary>
        public enum PartType
        {
            MapPiece = 0,
            Object = 1,
            Entity = 2,
            PlayerSpawnPoint = 4,
            Collision = 5,
            Navimesh = 8
        }
        internal const string StructureName = "PARTS_PARAM_ST";
        public string Name;
        public PartType Type;
        public int ModelIndex;
        public string SibFilename;
        public Vector3 Translation;
        public Vector3 EulerRotation;
        public Vector3 Scale;
        public int DisplayGroup1;
        public int DisplayGroup2;
        public int DisplayGroup3;
        public int DisplayGroup4;

        internal MSB_PartsParamSt() { }

        /// <summary>
        /// Reads the name, type, model index and second string, each separated by 4-byte gaps. Then
        /// it reads nine floats as translation, rotation and scale (x, y, z each) and four
        /// display-group ints, and finally skips 124 bytes (28 + 64 + 32).
        /// </summary>
        internal void Deserialize(BinaryReader reader)
        {
            var rootPos = reader.BaseStream.Position;
            Name = reader.ReadWStrFromAddress(rootPos);
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            Type = (PartType)reader.ReadInt32();
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            ModelIndex = reader.ReadInt32();
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            SibFilename = reader.ReadWStrFromAddress(rootPos);
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            Translation.x = reader.ReadSingle();
            Translation.y = reader.ReadSingle();
            Translation.z = reader.ReadSingle();
            EulerRotation.x = reader.ReadSingle();
            EulerRotation.y = reader.ReadSingle();
            EulerRotation.z = reader.ReadSingle();
            Scale.x = reader.ReadSingle();
            Scale.y = reader.ReadSingle();
            Scale.z = reader.ReadSingle();
            DisplayGroup1 = reader.ReadInt32();
            DisplayGroup2 = reader.ReadInt32();
            DisplayGroup3 = reader.ReadInt32();
            DisplayGroup4 = reader.ReadInt32();
            reader.BaseStream.Seek(28, SeekOrigin.Current);
            reader.BaseStream.Seek(64, SeekOrigin.Current);
            reader.BaseStream.Seek(32, SeekOrigin.Current);
        }
    }

    /// <summary>
    /// One point record; its ID is read after the transform even though it is declared first.
    /// </summary>
    public class MSB_PointParamSt
    {
        /// <summary>
        /// Point types not listed here are kept as raw numbers after the cast.
        /// </summary>
        public enum PointType
        {
            Sphere = 2,
            Cylinder = 3,
            Box = 5
        }
        internal const string StructureName = "POINT_PARAM_ST";

        public int ID;
        public string Name;
        public PointType Type;
        public Vector3 Translation;
        public Vector3 Rotation;

        internal MSB_PointParamSt() { }

        /// <summary>
        /// Skips 8 bytes after the type, reads two float triples and the ID, then skips 48 bytes.
        /// </summary>
        internal void Deserialize(BinaryReader reader)
        {
            var rootPos = reader.BaseStream.Position;
            Name = reader.ReadWStrFromAddress(rootPos);
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            Type = (PointType)reader.ReadInt32();
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            reader.BaseStream.Seek(4, SeekOrigin.Current);
            Translation.x = reader.ReadSingle();
            Translation.y = reader.ReadSingle();
            Translation.z = reader.ReadSingle();
            Rotation.x = reader.ReadSingle();
            Rotation.y = reader.ReadSingle();
            Rotation.z = reader.ReadSingle();
            ID = reader.ReadInt32();
            reader.BaseStream.Seek(48, SeekOrigin.Current);
        }
    }

    // This structure appears to be unused
    public class MSB_RouteParamSt
    {
        internal const string StructureName = "ROUTE_PARAM_ST";
        internal MSB_RouteParamSt() { }

        internal void Deserialize(BinaryReader reader) { }
    }
}
