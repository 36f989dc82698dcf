// Stand-in for SharpVectors (SVG#), which no registry serves here: only the members that
// System.Art.Controls.Page and System.Art.Dealer.ArtHandler call, handing the SVG work on to
// the NuGet package Svg.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using SharpVectors.Dom.Svg;
using Svg;

namespace SharpVectors.Dom.Svg
{
	public enum SvgLengthDirection
	{
		Horizontal,
		Vertical
	}

	public class SvgLength
	{
		// Pixels in one of each absolute CSS unit, at 96 px to the inch; relative units (%, em, ex) are not known here.
		private static readonly Dictionary<string, double> PixelsPerUnit = new Dictionary<string, double>
		{
			{ "", 1 }, { "px", 1 }, { "pt", 96.0 / 72 }, { "pc", 16 }, { "in", 96 }, { "cm", 96 / 2.54 }, { "mm", 96 / 25.4 }
		};

		private double fValue;

		public SvgLength(string length, object ownerElement, SvgLengthDirection direction)
		{
			Match parts = Regex.Match(length.Trim().ToLowerInvariant(), "^(.*?)([a-z%]*)$");
			fValue = double.Parse(parts.Groups[1].Value, CultureInfo.InvariantCulture) * PixelsPerUnit[parts.Groups[2].Value];
		}

		public double Value
		{
			get { return fValue; }
		}
	}

	public class SvgWindow
	{
		internal readonly int Width;
		internal readonly int Height;

		public SvgWindow(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public string Src { get; set; }
	}

	public class File
	{
		private readonly byte[] fContent;

		public File(Stream stream, string contentType, Uri uri)
		{
			MemoryStream content = new MemoryStream();
			stream.Position = 0;
			stream.CopyTo(content);
			fContent = content.ToArray();
		}

		// A new stream over the content on every read, so each reader starts at its beginning.
		public Stream Stream
		{
			get { return new MemoryStream(fContent, false); }
		}
	}
}

namespace SharpVectors.Renderer.Gdi
{
	public class GdiRenderer
	{
		private readonly SvgWindow fWindow;
		private readonly Color fBackColor;

		public GdiRenderer(SvgWindow window, Color backColor)
		{
			fWindow = window;
			fBackColor = backColor;
		}

		public Image Render()
		{
			SvgDocument document;
			using (WebResponse response = WebRequest.Create(fWindow.Src).GetResponse())
			using (Stream stream = response.GetResponseStream())
			{
				document = SvgDocument.Open<SvgDocument>(stream);
			}
			document.BaseUri = new Uri(fWindow.Src);

			Bitmap bitmap = new Bitmap(fWindow.Width, fWindow.Height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(fBackColor);
				document.Draw(graphics);
			}
			return bitmap;
		}
	}
}
