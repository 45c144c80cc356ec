using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ActiveNet
{
	/// <summary>
	/// This class uses a symmetric key algorithm (Rijndael/AES) to encrypt and 
	/// decrypt data. As long as encryption and decryption routines use the same
	/// parameters to generate the keys, the keys are guaranteed to be the same.
	/// </summary>
	public static class StringCipher
	{
		// This constant is used to determine the keysize of the encryption algorithm in bits.
		// We divide this by 8 within the code below to get the equivalent number of bytes.
		private const int Keysize = 128;

		// This constant determines the number of iterations for the password bytes generation function.
		private const int DerivationIterations = 1000;

		/// <summary>
		/// Encrypts a string using the supplied key. Encoding is done using RijndaelManaged (AES).
		/// </summary>
		/// <param name="plainText">The text to encrypt.</param>
		/// <param name="passPhrase">A password used to generate a key for encryption.</param>
		public static string Encrypt(string plainText, string passPhrase)
		{
			// Salt and IV is randomly generated each time, but is preprended to encrypted cipher text
			// so that the same Salt and IV values can be used when decrypting.  
			var saltStringBytes = Generate128BitsOfRandomEntropy();
			var ivStringBytes = Generate128BitsOfRandomEntropy();
			var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
			using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
			{
				// Keysize sets both the derived key length and the block size: 128 / 8 = 16 bytes
				// each. Changing it makes every string already encrypted unreadable.
				var keyBytes = password.GetBytes(Keysize / 8);
				using (var symmetricKey = new RijndaelManaged())
				{
					symmetricKey.BlockSize = Keysize;
					symmetricKey.Mode = CipherMode.CBC;
					symmetricKey.Padding = PaddingMode.PKCS7;
					using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
					{
						using (var memoryStream = new MemoryStream())
						{
							using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
							{
								cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
								// FlushFinalBlock writes the last PKCS7-padded block. Reading
								// memoryStream before it would lose up to 16 bytes.
								cryptoStream.FlushFinalBlock();
								// The layout is salt (16) + IV (16) + ciphertext, the order
								// Decrypt slices in. A 5-byte text pads to one 16-byte block,
								// giving 48 bytes, or 64 Base64 characters. An empty text still
								// yields a full padding block.
								var cipherTextBytes = saltStringBytes;
								cipherTextBytes = cipherTextBytes.Concat(ivStringBytes).ToArray();
								cipherTextBytes = cipherTextBytes.Concat(memoryStream.ToArray()).ToArray();
								memoryStream.Close();
								cryptoStream.Close();
								return Convert.ToBase64String(cipherTextBytes);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Decrypts a string using the supplied key. Encoding is done using RijndaelManaged (AES).
		/// </summary>
		/// <param name="cipherText">The text to decrypt.</param>
		/// <param name="passPhrase">A password used to generate a key for decryption.</param>
		public static string Decrypt(string cipherText, string passPhrase)
		{
			// Get the complete stream of bytes that represent:
			// [16 bytes of Salt] + [16 bytes of IV] + [n bytes of CipherText]
			var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
			// Get the saltbytes by extracting the first 16 bytes from the supplied cipherText bytes.
			var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(Keysize / 8).ToArray();
			// Get the IV bytes by extracting the next 16 bytes from the supplied cipherText bytes.
			var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(Keysize / 8).Take(Keysize / 8).ToArray();
			// Get the actual cipher text bytes by removing the first 32 bytes from the cipherText string.
			var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((Keysize / 8) * 2).Take(cipherTextBytesWithSaltAndIv.Length - ((Keysize / 8) * 2)).ToArray();

			// The salt and iteration count must match Encrypt's to rebuild the same key. A wrong
			// passphrase usually fails padding removal with a CryptographicException.
			using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
			{
				var keyBytes = password.GetBytes(Keysize / 8);
				using (var symmetricKey = new RijndaelManaged())
				{
					symmetricKey.BlockSize = Keysize;
					symmetricKey.Mode = CipherMode.CBC;
					symmetricKey.Padding = PaddingMode.PKCS7;
					using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
					{
						using (var memoryStream = new MemoryStream(cipherTextBytes))
						{
							using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
							{
								// Plaintext is never longer than its ciphertext, so this buffer is
								// large enough; decryptedByteCount trims it. A read may return fewer
								// bytes than asked, so reads go on until the stream ends.
								var plainTextBytes = new byte[cipherTextBytes.Length];
								var decryptedByteCount = 0;
								int read;
								while ((read = cryptoStream.Read(plainTextBytes, decryptedByteCount, plainTextBytes.Length - decryptedByteCount)) > 0)
									decryptedByteCount += read;
								memoryStream.Close();
								cryptoStream.Close();
								return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
							}
						}
					}
				}
			}
		}

		private static byte[] Generate128BitsOfRandomEntropy()
		{
			// This length must equal Keysize / 8, since Decrypt slices the salt and IV at that
			// width.
			var randomBytes = new byte[16]; // 16 Bytes will give us 128 bits.
			using (var rngCsp = new RNGCryptoServiceProvider())
			{
				// Fill the array with cryptographically secure random bytes.
				rngCsp.GetBytes(randomBytes);
			}
			return randomBytes;
		}
	}
}
