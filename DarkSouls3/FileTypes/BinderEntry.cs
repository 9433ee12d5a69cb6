using System;
using System.IO;
using System.Security.Cryptography;


namespace DarkSouls3.FileTypes {
    /// <summary>
    /// One entry of a BND4 binder, a BHF4/BDF4 pair or a BHD5/BDT pair: Size bytes at Offset in its
    /// archive's data stream. A BHD5 entry may carry an AES key with the ranges that it encrypts.
    /// </summary>
    public class BinderEntry : ArchiveEntryBase {
        public long Offset { get; private set; }
        public long Size { get; private set; }

        /// <summary>
        /// Bytes stored for the entry when they are padded past Size (BHD5), else 0.
        /// </summary>
        internal long PaddedSize;
        internal byte[] AesKey;

        /// <summary>
        /// Start and end pairs, from the entry's start; a pair whose end is not past its start is
        /// skipped.
        /// </summary>
        internal long[] AesRanges;

        internal BinderEntry(ArchiveBase parentArchive, string name, long offset, long size)
            : base(parentArchive.RootArchive, parentArchive, string.Empty, name) {
            Offset = offset;
            Size = size;
        }

        /// <summary>
        /// Decrypts the AES ranges (ECB, no padding) when asked to and then decompresses the bytes
        /// when they are DCX and decompress is set.
        /// </summary>
        public override void WriteBytesToStream(Stream outStream, bool decompress = true, bool decrypt = true) {
            byte[] data;
            using (var stream = ParentArchive.GetDataStream()) {
                stream.Position = Offset;
                data = new BinaryReader(stream).ReadBytes((int)Math.Max(Size, PaddedSize));
            }

            if (decrypt && AesKey != null) {
                using (var aes = Aes.Create()) {
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = PaddingMode.None;
                    using (var decryptor = aes.CreateDecryptor(AesKey, new byte[16])) {
                        for (int i = 0; i < AesRanges.Length; i += 2) {
                            var start = (int)AesRanges[i];
                            var length = (int)(AesRanges[i + 1] - AesRanges[i]);
                            if (length > 0) {
                                decryptor.TransformBlock(data, start, length, data, start);
                            }
                        }
                    }
                }
            }
            Array.Resize(ref data, (int)Size);

            if (decompress && DCX.IsCompressed(data)) {
                data = DCX.Decompress(data);
            }
            outStream.Write(data, 0, data.Length);
        }
    }
}
