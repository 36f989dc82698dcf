/*
 * Runs the site as a real process and checks it over HTTP. ArtServer takes a free loopback port,
 * starts the server, and waits until Default.aspx answers. Through IClassFixture, xUnit shares one
 * ArtServer across all ServerTests and disposes it after the last test. Tests pull image URLs out
 * of the example page, rewrite query parameters, and fetch the handler's output to check its
 * content type, size and pixel colours.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Xunit;

namespace System.Art.Tests
{
	// The README's start command on a free port, for at most 15 minutes; stopped when the tests end.
	public class ArtServer : IDisposable
	{
		public readonly string Root;
		private readonly Process fServer;

		public ArtServer()
		{
			// Binding to port 0 lets the OS pick a free port; the listener stops at once so the
			// server can bind it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			string start = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../System.Art.Dealer/start");
			fServer = Process.Start(new ProcessStartInfo("timeout", "900 " + start + " " + port) { UseShellExecute = false });
			Root = "http://127.0.0.1:" + port + "/artforms/";
			// Polls once a second; the exception filter lets the WebException escape after 60
			// retries, so a server that never starts fails the fixture instead of hanging.
			for (int tries = 0; ; tries++)
			{
				try
				{
					new WebClient().DownloadString(Root + "Default.aspx");
					return;
				}
				catch (WebException) when (tries < 60)
				{
					Thread.Sleep(1000);
				}
			}
		}

		public void Dispose()
		{
			// kill sends its default termination signal to the process started above, then the
			// fixture waits at most 20 seconds for it to exit.
			Process.Start("kill", fServer.Id.ToString()).WaitForExit();
			fServer.WaitForExit(20000);
		}
	}

	public class ServerTests : IClassFixture<ArtServer>
	{
		private const string ImageInput = "<input type=\"image\"";
		private readonly string fRoot;
		/// <summary>
		/// xUnit builds a new instance per test, so ResponseHeaders always belong to this test's
		/// latest request.
		/// </summary>
		private readonly WebClient fClient = new WebClient();

		public ServerTests(ArtServer server)
		{
			fRoot = server.Root;
		}

		// The decoded value of an attribute of the first tag that begins with tagStart.
		private string Attribute(string html, string tagStart, string name)
		{
			string tag = Regex.Match(html, tagStart + "[^>]*>").Value;
			// Accepts single or double quotes; \b stops a longer name such as xsrc from matching.
			// A missing tag or attribute yields an empty string.
			return HttpUtility.HtmlDecode(Regex.Match(tag, "\\b" + name + "=[\"']([^\"']*)").Groups[1].Value);
		}

		private string ExampleButtonSource()
		{
			return Attribute(fClient.DownloadString(fRoot + "Default.aspx"), ImageInput, "src");
		}

		private string ExampleLabelSource()
		{
			return Attribute(fClient.DownloadString(fRoot + "Default.aspx"), "<img ", "src");
		}

		private Bitmap DownloadImage(string address, string contentType)
		{
			// Page addresses are root-relative, so they are resolved against fRoot to keep the
			// test's host and port.
			byte[] image = fClient.DownloadData(new Uri(new Uri(fRoot), address));
			Assert.Equal(contentType, fClient.ResponseHeaders[HttpResponseHeader.ContentType]);
			return new Bitmap(new MemoryStream(image));
		}

		[Fact]
		public void ExampleButtonRollsOverAndConfirms()
		{
			string page = fClient.DownloadString(fRoot + "Default.aspx");
			string src = Attribute(page, ImageInput, "src");

			Assert.StartsWith("/artforms/ArtDealer.ashx?Id=Save&Text=Save&", src);
			Assert.Contains("&Style=Enabled&", src);
			Assert.Equal("this.src='" + src + "';", Attribute(page, ImageInput, "onMouseOut"));
			// The rollover swaps only the Style value and leaves every other parameter as it was.
			Assert.Equal("this.src='" + src.Replace("Style=Enabled", "Style=Highlight") + "';", Attribute(page, ImageInput, "onMouseOver"));
			// The quotes in the message are backslash-escaped inside the single-quoted JavaScript
			// string.
			Assert.Equal("return confirm('Save \\'all\\' changes?');", Attribute(page, ImageInput, "onClick"));
		}

		[Fact]
		public void ExampleLabelPointsAtTheHandler()
		{
			string src = ExampleLabelSource();

			Assert.StartsWith("/artforms/ArtDealer.ashx?Id=Title&Text=Hello&", src);
			Assert.Contains("&Type=Label&", src);
		}

		[Fact]
		public void ButtonTemplateDrawsTheRequestedStyle()
		{
			// a%3Cb decodes to a<b, which must come back escaped in the SVG text node. The later
			// request, without Style, selects the Enabled image.
			string svg = fClient.DownloadString(fRoot + "Button.aspx?Theme=Standard.theme&Style=Disabled&Text=a%3Cb&Width=80px");
			Assert.Equal("image/svg+xml", fClient.ResponseHeaders[HttpResponseHeader.ContentType]);
			XElement root = XElement.Parse(svg);
			Assert.Equal("80px", (string)root.Attribute("width"));
			Assert.Contains(">a&lt;b</text>", svg);
			Assert.Contains("Themes/Standard.Disabled.png", svg);

			Assert.Contains("Themes/Standard.Enabled.png", fClient.DownloadString(fRoot + "Button.aspx?Theme=Standard.theme&Text=a"));
		}

		[Fact]
		public void HandlerDrawsTheButtonAsPng()
		{
			// The example button asks for JPG; PNG is lossless, so an exact pixel colour can be
			// checked.
			string png = ExampleButtonSource().Replace("ImageType=JPG", "ImageType=PNG");
			using (Bitmap image = DownloadImage(png, "image/png"))
			{
				Assert.Equal(new Size(50, 26), image.Size);
				Assert.Equal(Color.FromArgb(0x33, 0x66, 0xcc), image.GetPixel(2, 2));
			}

			// With no Type, the handler draws Button.aspx all the same.
			Assert.Equal(fClient.DownloadData(new Uri(new Uri(fRoot), png)), fClient.DownloadData(new Uri(new Uri(fRoot), png.Replace("&Type=Button", ""))));
		}

		[Fact]
		public void HandlerFailsWithoutShowingWhy()
		{
			// WebClient turns the 500 status into a WebException whose Response still carries the
			// body checked below.
			WebException failure = Assert.Throws<WebException>(() => fClient.DownloadString(fRoot + "ArtDealer.ashx?Type=Button&Text=a&Height=26px"));
			HttpWebResponse response = (HttpWebResponse)failure.Response;
			Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
			Assert.DoesNotContain("Exception", new StreamReader(response.GetResponseStream()).ReadToEnd());
		}

		[Fact]
		public void HandlerDrawsJpeg()
		{
			DownloadImage(ExampleButtonSource(), "image/jpeg").Dispose();
		}

		[Fact]
		public void HandlerDrawsTheLabelOnItsBackColour()
		{
			// The colour parameters come last, so replacing from BackColorA= to the end makes the
			// back colour opaque green (0,128,0). Pixel (59,0) is the top-right corner of the
			// 60×14 image.
			using (Bitmap image = DownloadImage(Regex.Replace(ExampleLabelSource(), "BackColorA=.*", "BackColorA=255&BackColorR=0&BackColorG=128&BackColorB=0"), "image/png"))
			{
				Assert.Equal(new Size(60, 14), image.Size);
				Assert.Equal(Color.FromArgb(0, 128, 0), image.GetPixel(59, 0));
			}
		}
	}
}
