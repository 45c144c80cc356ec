using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;

namespace TorviTra
{
    public class Tarlike
    {
        static byte[] _key = new byte[] {
  0x00, 0x00, 0x00, 0x00,   0x00, 0x00, 0x00, 0x00,
  0x00, 0x00, 0x00, 0x00,   0x00, 0x00, 0x00, 0x00,
  0x00, 0x00, 0x00, 0x00,   0x00, 0x00, 0x00, 0x00,
  0x00, 0x00, 0x00, 0x00,   0x00, 0x00, 0x00, 0x00
};

        static byte[] _iv = new byte[] {
  0x00, 0x00, 0x00, 0x00,  0x00, 0x00, 0x00, 0x00,
  0x00, 0x00, 0x00, 0x00,  0x00, 0x00, 0x00, 0x00
};
        public static byte[] Archive(string[] files)
        {
            MemoryStream m = null;

            try
            {
                m = new MemoryStream();
                using (BinaryWriter w = new BinaryWriter(m))
                {
                    m = null;

                    foreach (string filepath in files)
                    {
                        w.Write(true);
                        w.Write(Path.GetFileName(filepath));
                        byte[] data;
                        using (FileStream f = System.IO.File.OpenRead(filepath))
                        {
                            data = new byte[f.Length];
                            f.Read(data, 0, data.Length);
                        }
                        w.Write(data.Length);
                        w.Write(data);
                    }

                    w.Write(false);
                    return ((MemoryStream)w.BaseStream).ToArray();
                }
            }
            finally
            {
                if (m != null)
                {
                    m.Dispose();
                }
            }
        }

        public static void Extract(byte[] data, string folder)
        {
            MemoryStream m = null;

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            try
            {
                m = new MemoryStream(data);

                string baseFolder = Path.GetFullPath(folder);
                if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    baseFolder += Path.DirectorySeparatorChar;
                }

                using (BinaryReader r = new BinaryReader(m))
                {
                    m = null;
                    bool hasFile = r.ReadBoolean();
                    while (hasFile)
                    {
                        string filename = r.ReadString();
                        int fileLength = r.ReadInt32();
                        byte[] fileData = r.ReadBytes(fileLength);

                        string targetPath = Path.GetFullPath(Path.Combine(baseFolder, filename));
                        if (!targetPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new InvalidDataException("Archive entry lies outside the extraction folder: " + filename);
                        }

                        using (FileStream f = System.IO.File.Create(targetPath))
                        {
                            f.Write(fileData, 0, fileLength);
                        }
                        hasFile = r.ReadBoolean();
                    }
                }
            }
            finally
            {
                if (m != null)
                {
                    m.Dispose();
                }
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public static byte[] Compress(byte[] decompressedData)
        {
            using (MemoryStream compressedStream = new MemoryStream())
            {
                using (GZipStream gzipStream = new GZipStream(compressedStream, CompressionLevel.Optimal))
                {
                    using (MemoryStream decompressedStream = new MemoryStream(decompressedData))
                    {
                        // A 32K buffer should be enough for this purpose
                        byte[] buffer = new byte[32 * 1024];
                        int cbRead = 0;
                        while ((cbRead = decompressedStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            gzipStream.Write(buffer, 0, cbRead);
                        }
                    }
                }
                return compressedStream.ToArray();
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public static byte[] Decompress(byte[] compressedData)
        {
            using (MemoryStream compressedStream = new MemoryStream(compressedData))
            {
                using (GZipStream gzipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
                {
                    using (MemoryStream decompressedStream = new MemoryStream())
                    {
                        // A 32K buffer should be enough for this purpose
                        byte[] buffer = new byte[32 * 1024];
                        int cbRead = 0;
                        while ((cbRead = gzipStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            decompressedStream.Write(buffer, 0, cbRead);
                        }
                        return decompressedStream.ToArray();
                    }
                }
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public static byte[] EncryptBytesToBytes(byte[] plainText)
        {
            // Check arguments.
            if (plainText == null || plainText.Length == 0)
                throw new ArgumentNullException("plainText");
            if (_key == null || _key.Length == 0)
                throw new ArgumentNullException("Key");
            if (_iv == null || _iv.Length == 0)
                throw new ArgumentNullException("IV");

            byte[] encrypted;
            // Create an RijndaelManaged object
            // with the specified key and IV.
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = _key;
                rijAlg.IV = _iv;
                rijAlg.Padding = PaddingMode.PKCS7;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        //Write all data to the stream.
                        csEncrypt.Write(plainText, 0, plainText.Length);
                        csEncrypt.FlushFinalBlock();
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public static byte[] DecryptBytesFromBytes(byte[] cipherText)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException("cipherText");
            if (_key == null || _key.Length == 0)
                throw new ArgumentNullException("Key");
            if (_iv == null || _iv.Length == 0)
                throw new ArgumentNullException("IV");

            // Declare the array used to hold
            // the decrypted data.
            byte[] plaintext = null;

            // Create an RijndaelManaged object
            // with the specified key and IV.
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = _key;
                rijAlg.IV = _iv;
                rijAlg.Padding = PaddingMode.PKCS7;

                // Create a decryptor to perform the stream transform.
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream())
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
                    {
                        csDecrypt.Write(cipherText, 0, cipherText.Length);
                        csDecrypt.FlushFinalBlock();
                        plaintext = msDecrypt.ToArray();
                    }
                }

            }
            return plaintext;
        }

        public static byte[] HexadecimalStringToByteArray(string input)
        {
            int inputLength = input.Length;
            byte[] returnBytes = new byte[ inputLength / 2];
            using (StringReader reader = new StringReader(input))
            {
                for (int i = 0; i < inputLength/2; i++)
                {
                    returnBytes[i] = Convert.ToByte(new string(new char[] { (char)reader.Read(), (char)reader.Read() }), 16);
                }
            }
            return returnBytes;
        }

        public static byte[] CompressedArchive(string[] files)
        {
            return Compress(Archive(files));
        }

        public static void ExtractCompressed(byte[] data, string folder)
        {
            Extract(Decompress(data), folder);
        }

        public static byte[] EncryptedCompressedArchive(string[] files)
        {
            return EncryptBytesToBytes(Compress(Archive(files)));
        }

        public static void ExtractCompressedEncrypted(byte[] data, string folder)
        {
            Extract(Decompress(DecryptBytesFromBytes(data)), folder);
        }

    }
}
