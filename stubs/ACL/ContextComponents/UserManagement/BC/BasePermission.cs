// Stand-in for the maker's user management (ACL.ContextComponents.UserManagement.BC): permissions, password hashes, reset tokens.
using System.Security.Cryptography;
using System.Text;

namespace ACL.ContextComponents.UserManagement.BC
{
	/// <summary>A permission a role grants: the framework's own or a member of the program's permission enum, compared by enum type and name.</summary>
	public sealed record BasePermission(string Type, string Name)
	{
		public static readonly BasePermission ManageUsers = new(typeof(BasePermission).FullName!, nameof(ManageUsers));
		public static readonly BasePermission ManageRoles = new(typeof(BasePermission).FullName!, nameof(ManageRoles));
		public static IEnumerable<BasePermission> All => [ManageUsers, ManageRoles];

		public static implicit operator BasePermission(Enum value) => new(value.GetType().FullName!, value.ToString());
		public override string ToString() => Name;
	}
}

namespace ACL.ContextComponents.UserManagement.BC.Identity.Users
{
	/// <summary>Salted PBKDF2 password hashes: "iterations.salt.hash".</summary>
	public static class PasswordHash
	{
		const int Iterations = 100_000;

		public static string Create(string password)
		{
			var salt = RandomNumberGenerator.GetBytes(16);
			return $"{Iterations}.{Convert.ToBase64String(salt)}.{Convert.ToBase64String(Derive(password, salt, Iterations))}";
		}

		public static bool Verify(string? password, string? hash)
		{
			var parts = hash?.Split('.');
			if (password == null || parts is not { Length: 3 } || !int.TryParse(parts[0], out var iterations)) return false;
			return CryptographicOperations.FixedTimeEquals(Derive(password, Convert.FromBase64String(parts[1]), iterations), Convert.FromBase64String(parts[2]));
		}

		static byte[] Derive(string password, byte[] salt, int iterations) => Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, 32);
	}
}

namespace ACL.ContextComponents.UserManagement.BC.User
{
	/// <summary>Signed, timed tokens for password reset links: "e-mail|ticks|signature" in URL-safe base64; the key lives in the data folder.</summary>
	public static class TokenHelper
	{
		static byte[]? key;
		static byte[] Key
		{
			get
			{
				if (key != null) return key;
				var path = Path.Combine(ACL.ES.StoreHelper.DataFolder, "token.key");
				lock (typeof(TokenHelper))
				{
					if (File.Exists(path)) return key = Convert.FromBase64String(File.ReadAllText(path).Trim());
					Directory.CreateDirectory(ACL.ES.StoreHelper.DataFolder);
					key = RandomNumberGenerator.GetBytes(32);
					File.WriteAllText(path, Convert.ToBase64String(key));
					return key;
				}
			}
		}

		public static string CreateToken(string email) => CreateToken(email, DateTimeOffset.UtcNow);

		static string CreateToken(string email, DateTimeOffset issued)
		{
			var payload = $"{email}|{issued.UtcTicks}";
			var signature = Convert.ToBase64String(HMACSHA256.HashData(Key, Encoding.UTF8.GetBytes(payload)));
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(payload + "|" + signature)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		/// <summary>True when <paramref name="token"/> is genuine and younger than <paramref name="maxAge"/>; gives the e-mail address it was made for.</summary>
		public static bool IsValidToken(string? token, TimeSpan maxAge, ref string? email)
		{
			try
			{
				var text = token!.Replace('-', '+').Replace('_', '/');
				text += new string('=', (4 - text.Length % 4) % 4);
				var parts = Encoding.UTF8.GetString(Convert.FromBase64String(text)).Split('|');
				if (parts.Length != 3 || !long.TryParse(parts[1], out var ticks)) return false;
				var issued = new DateTimeOffset(ticks, TimeSpan.Zero);
				if (CreateToken(parts[0], issued) != token.TrimEnd('=') || DateTimeOffset.UtcNow - issued > maxAge || issued > DateTimeOffset.UtcNow.AddMinutes(1)) return false;
				email = parts[0];
				return true;
			}
			catch (Exception e) when (e is FormatException or NullReferenceException or ArgumentException) { return false; }
		}
	}
}
