using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace PRIRITRO.UODOTNET.Tests
{
	/// <summary>Two TLS stand-ins: one whose certificate Mono's store trusts (cert-sync --user), one it does not.</summary>
	public sealed class TlsServers : IDisposable
	{
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "uotls-" + Guid.NewGuid().ToString("N"));
		private readonly string m_Store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono");
		private readonly string[] m_Trusted;

		public TlsServers()
		{
			Directory.CreateDirectory(m_Folder);
			Trusted = new ServerFixture(Certificate("trusted"), "pw");
			string[] before = StoreFiles();
			Run("cert-sync", "--user \"" + Path.Combine(m_Folder, "trusted.pem") + "\"");
			m_Trusted = Array.FindAll(StoreFiles(), file => Array.IndexOf(before, file) < 0);
			Untrusted = new ServerFixture(Certificate("untrusted"), "pw");
			Client = new X509Certificate2(Certificate("client"), "pw");
		}

		public ServerFixture Trusted { get; private set; }
		public ServerFixture Untrusted { get; private set; }
		public X509Certificate2 Client { get; private set; }

		/// <summary>A self-signed certificate for localhost, as PKCS#12 that Mono can read.</summary>
		private string Certificate(string name)
		{
			string pem = Path.Combine(m_Folder, name + ".pem"), key = Path.Combine(m_Folder, name + ".key"), p12 = Path.Combine(m_Folder, name + ".p12");
			// The subject alternative name matches the host name the tests connect to, and the
			// random organization makes each certificate distinct.
			Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost/O=uotest-" + Guid.NewGuid().ToString("N") + " -addext subjectAltName=DNS:localhost -keyout \"" + key + "\" -out \"" + pem + "\"");
			// The servers and the client all load this file with the password "pw".
			Run("openssl", "pkcs12 -export -in \"" + pem + "\" -inkey \"" + key + "\" -out \"" + p12 + "\" -passout pass:pw -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
			return p12;
		}

		private static void Run(string program, string arguments)
		{
			using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
			{
				// Both output streams are drained before WaitForExit. A non-zero exit code throws
				// with the collected error text.
				process.StandardOutput.ReadToEnd();
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new InvalidOperationException(program + " failed: " + error);
			}
		}

		/// <summary>The files of the user's Mono certificate store, so that the test removes what cert-sync adds.</summary>
		private string[] StoreFiles()
		{
			// A missing store folder counts as no files, so the first cert-sync still has a
			// baseline to compare against.
			return Directory.Exists(m_Store) ? Directory.GetFiles(m_Store, "*", SearchOption.AllDirectories) : new string[0];
		}

		public void Dispose()
		{
			// The added store files are removed first so the trusted certificate does not outlive
			// the run; then both servers stop and the certificate folder is deleted.
			foreach (string file in m_Trusted)
				File.Delete(file);
			Trusted.Dispose();
			Untrusted.Dispose();
			Directory.Delete(m_Folder, true);
		}
	}

	public class TlsTests : IClassFixture<TlsServers>
	{
		private readonly TlsServers m_Servers;

		public TlsTests(TlsServers servers)
		{
			m_Servers = servers;
		}

		private UniSession OpenSecure(ServerFixture server, X509Certificate certificate)
		{
			// The "uvcs" service with true asks for a secure connection, optionally presenting a
			// client certificate.
			return UniObjects.OpenSession("localhost", server.Port, ServerFixture.User, ServerFixture.Password, server.Account, "uvcs", true, certificate);
		}

		[Fact]
		public void SecureSessionsWithAndWithoutAClientCertificate()
		{
			// The trusted server must accept a session both without a client certificate and with
			// one.
			foreach (X509Certificate certificate in new X509Certificate[] { null, m_Servers.Client })
			{
				UniSession session = OpenSecure(m_Servers.Trusted, certificate);
				Assert.True(session.IsSecure);
				Assert.Equal(ServerFixture.User, session.GetAtVariable(UniObjectsTokens.AT_LOGNAME).ToString());
				UniObjects.CloseSession(session);
			}
		}

		[Fact]
		public void AServerCertificateThatIsNotTrustedIsRefused()
		{
			UniSessionException e = Assert.Throws<UniSessionException>(() => OpenSecure(m_Servers.Untrusted, null));
			Assert.Contains("SSL handshake failed", e.Message);
		}
	}
}
