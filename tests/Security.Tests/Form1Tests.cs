using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace melridex.Tests
{
	// Drives Form1 as Program joins it, against the stand-in CA and OCSP server in stubs/.
	public class Form1Tests : IDisposable
	{
		// Under the test host BaseDirectory lacks the trailing separator that Form1 counts on.
		static readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
		static readonly string repo = Repo(baseDir);
		static readonly string pki = Path.Combine(baseDir, "pki");
		readonly List<Process> responders = new List<Process>();
		readonly Form1 form = new Form1();
		readonly string caUrl;

		public Form1Tests()
		{
			// The first start makes the test PKI and puts the stand-in CA into ca-cert/ under baseDir.
			caUrl = StartResponder("ca");
			FieldOf(form, "appBaseDir").SetValue(form, baseDir);
			form.Show();
		}

		public void Dispose()
		{
			form.Close();
			foreach (Process responder in responders)
			{
				responder.Kill();
				responder.WaitForExit();
			}
		}

		[Fact]
		public void StartKeepsTheWindowUpWithoutException()
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(repo, "src/bin/Debug/net48/Security.exe") + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process app = Process.Start(info))
			{
				bool exited = app.WaitForExit(5000);
				if (!exited)
				{
					app.Kill();
				}
				app.WaitForExit();
				string output = app.StandardOutput.ReadToEnd() + app.StandardError.ReadToEnd();
				Assert.False(exited, output);
				Assert.DoesNotContain("Exception", output);
			}
		}

		[Fact]
		public void OpenShowsDerAsBase64AndPemAsText()
		{
			string der = Path.Combine(pki, "good.der");
			File.WriteAllBytes(der, Convert.FromBase64String(Base64("good")));
			// Another program holds the file open and lets others only read it.
			using (new FileStream(der, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				Click("btnOpenCertFile", der);
			}
			Assert.Equal(Base64("good"), Box().Text);
			Click("btnOpenCertFile", Path.Combine(pki, "good.pem"));
			Assert.Equal(Pem("good"), Box().Text);
		}

		[Fact]
		public void VerifyAnswersGoodRevokedAndUnknown()
		{
			UseStandInRoot(caUrl);
			Assert.Contains("证书状态正常", Verify(Pem("good")));
			Assert.Contains("已被吊销", Verify(Base64("revoked")));
			Assert.Contains("状态未知", Verify(Pem("unknown")));
		}

		[Fact]
		public void VerifyRejectsInputCaChainAndDates()
		{
			Assert.Contains("证书为空！", Verify(""));
			Assert.Contains("证书数据格式错误！", Verify("not base64!"));
			Assert.Contains("读取/解析CA证书失败！", Verify(Pem("foreign")));
			// Form1's own GZCA ROOT CA did not sign the stand-in CA.
			Assert.Contains("验证证书链失败", Verify(Pem("good")));
			UseStandInRoot(caUrl);
			Assert.Contains("证书已过有效期！", Verify(Pem("expired")));
		}

		[Fact]
		public void VerifyChecksTheServerAndWhoSignedTheAnswer()
		{
			UseStandInRoot("http://127.0.0.1:" + FreePort());
			Assert.Contains("连接OCSP服务器超时！", Verify(Pem("good")));
			// A web page where the OCSP server should be: no failed answer may keep its connection, or
			// the third check waits for one until it times out.
			HttpListener page = new HttpListener();
			string pageUrl = "http://127.0.0.1:" + FreePort() + "/";
			page.Prefixes.Add(pageUrl);
			page.Start();
			new Thread(() =>
			{
				while (true)
				{
					HttpListenerResponse response = page.GetContext().Response;
					byte[] html = Encoding.ASCII.GetBytes("<html></html>");
					response.OutputStream.Write(html, 0, html.Length);
					response.Close();
				}
			}) { IsBackground = true }.Start();
			UseStandInRoot(pageUrl);
			for (int check = 0; check < 3; check++)
			{
				Assert.Contains("malformed response", Verify(Pem("good")));
			}
			UseStandInRoot(StartResponder("foreign"));
			Assert.Contains("OCSP响应签名验证失败！", Verify(Pem("good")));
			UseStandInRoot(StartResponder("delegated"));
			Assert.Contains("证书状态正常", Verify(Pem("good")));
			UseStandInRoot(StartResponder("stale"));
			Assert.Contains("OCSP响应已过期！", Verify(Pem("good")));
		}

		[Fact]
		public void CtrlASelectsAllOfTheCertificateBox()
		{
			TextBox box = Box();
			box.Text = "MIIBszCCAVegAwIBAgII";
			box.Select(0, 0);
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(box, new object[] { new KeyEventArgs(Keys.Control | Keys.A) });
			Assert.Equal(box.Text.Length, box.SelectionLength);
		}

		string Verify(string cert)
		{
			Box().Text = cert;
			return Click("btnQueryOCSP", null);
		}

		// Clicks a button of the form and answers what it opens: a message box is read and closed, the
		// open-file dialog gets path and is accepted. Returns the message box's text.
		string Click(string button, string path)
		{
			string message = null;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (open.GetType().Name == "MessageBoxForm")
					{
						message = (string)Field(open, "msgbox_text");
						open.Close();
					}
					else if (open != form && open.AcceptButton != null)
					{
						AllControls(open).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
						open.AcceptButton.PerformClick();
					}
				}
			};
			timer.Start();
			((Button)Field(form, button)).PerformClick();
			timer.Stop();
			return message;
		}

		void UseStandInRoot(string url)
		{
			FieldOf(form, "GZCAROOTCA").SetValue(form, Base64("root"));
			((TextBox)Field(form, "tbOCSPUrl")).Text = url;
		}

		string StartResponder(string signer)
		{
			int port = FreePort();
			ProcessStartInfo info = new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\" \"{2}\" {3} {4}",
				Path.Combine(repo, "stubs/ocsp-responder.sh"), pki, baseDir, port, signer));
			info.UseShellExecute = false;
			info.RedirectStandardError = true;
			Process responder = Process.Start(info);
			responders.Add(responder);
			// openssl ocsp hangs on a connection that sends nothing, so its own word says it is ready.
			string line;
			while ((line = responder.StandardError.ReadLine()) != null && !line.Contains("waiting for OCSP client connections"))
			{
			}
			return "http://127.0.0.1:" + port;
		}

		static string Repo(string dir)
		{
			while (!File.Exists(Path.Combine(dir, "stubs/ocsp-responder.sh")))
			{
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			}
			return dir;
		}

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static string Pem(string name)
		{
			return File.ReadAllText(Path.Combine(pki, name + ".pem"));
		}

		static string Base64(string name)
		{
			return string.Concat(Pem(name).Split('\n').Where(line => !line.StartsWith("-----")));
		}

		TextBox Box()
		{
			return (TextBox)Field(form, "tbCert");
		}

		static object Field(object owner, string name)
		{
			return FieldOf(owner, name).GetValue(owner);
		}

		static FieldInfo FieldOf(object owner, string name)
		{
			return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
		}

		static IEnumerable<Control> AllControls(Control parent)
		{
			return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
		}
	}
}
