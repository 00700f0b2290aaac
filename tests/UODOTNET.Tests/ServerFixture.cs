using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace PRIRITRO.UODOTNET.Tests
{
	/// <summary>Starts the server stand-in on a free loopback port with a fresh account folder, and stops it.</summary>
	public sealed class ServerFixture : IDisposable
	{
		public const string User = "tester";
		public const string Password = "s3cret";
		private readonly Process m_Server;

		public ServerFixture() : this(null, null)
		{
		}

		internal ServerFixture(string certificate, string certificatePassword)
		{
			Account = Path.Combine(Path.GetTempPath(), "uoaccount-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Account);
			string arguments = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UniRPCServerStub.exe") + "\" --port 0 --account \""
				+ Account + "\" --user " + User + " --password " + Password;
			if (certificate != null)
				arguments += " --cert \"" + certificate + "\" --certpass " + certificatePassword;
			m_Server = Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
			string line = m_Server.StandardOutput.ReadLine();
			if (line == null || !line.StartsWith("listening on "))
				throw new InvalidOperationException("The server stand-in did not start: " + line);
			Port = int.Parse(line.Substring("listening on ".Length));
		}

		public string Account { get; private set; }
		public int Port { get; private set; }

		public UniSession Open()
		{
			return UniObjects.OpenSession("localhost", Port, User, Password, Account);
		}

		/// <summary>Creates a file of the account: records as "id", "field1", "field2"... and dictionary entries likewise.</summary>
		public void CreateFile(string name, string[][] records, string[][] dictionary = null)
		{
			Write(Path.Combine(Account, name), records);
			Write(Path.Combine(Account, "D_" + name), dictionary ?? new string[0][]);
		}

		public string ReadRecord(string file, string id)
		{
			string path = Path.Combine(Account, file, id);
			return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null;
		}

		private static void Write(string folder, string[][] records)
		{
			Directory.CreateDirectory(folder);
			foreach (string[] record in records)
				File.WriteAllText(Path.Combine(folder, record[0]), string.Join("\n", record, 1, record.Length - 1), Encoding.UTF8);
		}

		public void Dispose()
		{
			if (!m_Server.HasExited)
				m_Server.Kill();
			m_Server.Dispose();
			Directory.Delete(Account, true);
		}
	}

	/// <summary>
	/// Every test class marked [Collection("Server")] shares one instance of this fixture, so they
	/// all use the same process and account folder.
	/// </summary>
	[CollectionDefinition("Server")]
	public class ServerCollection : ICollectionFixture<ServerFixture>
	{
	}
}
