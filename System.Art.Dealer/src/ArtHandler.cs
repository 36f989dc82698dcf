/*
 * Renders a server-side SVG page to a raster image for an HTTP request. An SvgWindow is sized from
 * the Height and Width query values, and its source is a sibling .aspx page chosen by the Type
 * value. A GdiRenderer draws that page over a background taken from the BackColor ARGB values. The
 * bitmap is then encoded as PNG or JPEG and written to the response, which is marked for server
 * caching per distinct query string.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using SharpVectors.Renderer.Gdi;
using SharpVectors.Dom.Svg;
using System.Drawing.Imaging;
using System.Drawing;
namespace System.Art.Dealer {
	public class ArtHandler: IHttpHandler {

		private Bitmap GetCache(HttpContext context) {
			// The cache key is the whole query string, so any change to a parameter or its order
			// gives a different key.
			return (Bitmap)context.Cache[context.Request.QueryString.ToString()];
		}

		/// <summary>
		/// Parses the ARGB value of BackColor
		/// </summary>
		/// <param name="context">Current context</param>
		/// <returns>A Color that represents a background color</returns>
		private Color GetArgbValue(HttpContext context) {
			// All four components must be present, numeric and within 0–255. Any failure, such as
			// a missing value or 300, yields Transparent.
			try {
				return Color.FromArgb(int.Parse(context.Request.QueryString["BackColorA"]), int.Parse(context.Request.QueryString["BackColorR"])
					, int.Parse(context.Request.QueryString["BackColorG"]), int.Parse(context.Request.QueryString["BackColorB"]));
			} catch {
				return Color.Transparent;
			}
		}

		/// <summary>
		/// Determines the image encoder
		/// </summary>
		/// <param name="mimeType">Format mimeType</param>
		/// <returns>An ImageCodecInfo</returns>
		private static ImageCodecInfo GetEncoderInfo(String mimeType) {
			int j;
			ImageCodecInfo[] encoders;
			encoders = ImageCodecInfo.GetImageEncoders();
			// This is an exact, case-sensitive MIME match, and it returns null when no encoder
			// matches.
			for (j = 0; j < encoders.Length; ++j) {
				if (encoders[j].MimeType == mimeType)
					return encoders[j];
			}
			return null;
		}

		private void WriteOutput(Bitmap OutBitmap, ref System.IO.MemoryStream OutStream, ImageFormat BitmapType) {
			// PNG uses the default encoder. Every other format is written as JPEG at quality 95.
			if (BitmapType == ImageFormat.Png) {
				OutBitmap.Save(OutStream, BitmapType);
				return;
			}
			EncoderParameters myEncoderParameters = new EncoderParameters(1);
			myEncoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 95L);
			ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/jpeg");
			OutBitmap.Save(OutStream, myImageCodecInfo, myEncoderParameters);
		}

		#region IHttpHandler Members

		public void ProcessRequest(HttpContext context) {
			Bitmap bmp = GetCache(context);
			string ContentType = "image/png";
			ImageFormat format = ImageFormat.Png;
			// Matching is case-insensitive, and an unrecognised value such as "gif" keeps the PNG
			// default.
			if (context.Request.QueryString["ImageType"] != null && context.Request.QueryString["ImageType"] != "") {
				switch (context.Request.QueryString["ImageType"].ToUpper()) {
					case "PNG":
						ContentType = "image/png";
						format = ImageFormat.Png;
						break;
					case "JPG":
						ContentType = "image/jpeg";
						format = ImageFormat.Jpeg;
						break;
				}
			}
			try {
				MemoryStream ms = new MemoryStream();
				context.Response.ClearContent();
				context.Response.ContentType = ContentType;
				GdiRenderer gr = null;
				SvgLength height = new SvgLength(context.Request.QueryString["Height"], null, SvgLengthDirection.Vertical);
				SvgLength width = new SvgLength(context.Request.QueryString["Width"], null, SvgLengthDirection.Horizontal);
				// The SVG lengths are truncated to whole pixels, so 120.7 becomes 120.
				SvgWindow window = new SvgWindow((int)width.Value, (int)height.Value);
				if (context.Request.QueryString["Type"] != "" && context.Request.QueryString["Type"] != null) {
					// For example, …/ArtDealer.ashx?Type=Badge&… becomes
					// …/Badge.aspx?Type=Badge&…, so the page receives the same parameters.
					window.Src = context.Request.Url.AbsoluteUri.Replace("ArtDealer.ashx"
						, context.Request.QueryString["Type"] + ".aspx");
				} else {
					window.Src = context.Request.Url.AbsoluteUri.Replace("ArtDealer.ashx"
						, "Button.aspx");
				}
				gr = new GdiRenderer(window, GetArgbValue(context));
				bmp = (Bitmap)gr.Render();
				WriteOutput(bmp, ref ms, format);
				bmp.Dispose();
				context.Response.BinaryWrite(ms.ToArray());
				context.Response.Cache.SetCacheability(HttpCacheability.Server);
				// Varying on every parameter caches one output for each distinct query string.
				context.Response.Cache.VaryByParams["*"] = true;
			} catch (Exception) {
				// Any failure while rendering or encoding replaces the image with a plain-text 500
				// response.
				context.Response.StatusCode = 500;
				context.Response.ContentType = "text/plain";
				context.Response.Write("The image could not be drawn.");
			}
		}

		public bool IsReusable {
			// The handler has no fields, so one instance can serve many requests.
			get { return true; }
		}

		#endregion

	}
}
