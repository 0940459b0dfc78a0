// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Strings): salted password hashes.
using System;
using System.Security.Cryptography;

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings {
	/// <summary>
	/// A hash is base64 of 16 bytes of random salt followed by 32 bytes of PBKDF2 over the password.
	/// </summary>
	public static class StringHashTools {
		private const int SaltLength = 16;
		private const int HashLength = 32;
		private const int Iterations = 10000;

		public static string HashPassword(string password) {
			var salt = new byte[SaltLength];
			using (var random = RandomNumberGenerator.Create())
				random.GetBytes(salt);
			var result = new byte[SaltLength + HashLength];
			Buffer.BlockCopy(salt, 0, result, 0, SaltLength);
			Buffer.BlockCopy(Derive(password, salt), 0, result, SaltLength, HashLength);
			return Convert.ToBase64String(result);
		}

		/// <summary>Whether the password gives the hash; an ill-formed hash throws <see cref="ArgumentException"/>.</summary>
		public static bool ComparePasswordToHash(string password, string hash) {
			byte[] bytes;
			try {
				bytes = Convert.FromBase64String(hash ?? string.Empty);
			} catch (FormatException e) {
				throw new ArgumentException("The password hash is not valid.", nameof(hash), e);
			}
			if (bytes.Length != SaltLength + HashLength)
				throw new ArgumentException("The password hash is not valid.", nameof(hash));

			var salt = new byte[SaltLength];
			Buffer.BlockCopy(bytes, 0, salt, 0, SaltLength);
			var expected = Derive(password, salt);
			var difference = 0;
			for (var i = 0; i < HashLength; i++)
				difference |= expected[i] ^ bytes[SaltLength + i];
			return difference == 0;
		}

		private static byte[] Derive(string password, byte[] salt) {
			using (var pbkdf2 = new Rfc2898DeriveBytes(password ?? string.Empty, salt, Iterations))
				return pbkdf2.GetBytes(HashLength);
		}
	}
}
