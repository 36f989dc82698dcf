/*
 * Defines the XML shape of a theme file and a page base that serves SVG images built from a theme.
 * LoadTheme reads Type and Style from the query string, fetches the named theme from the site's
 * /artforms/Themes/ folder through GetReferencedFile, deserializes it into Theme and picks one
 * StyleType into CurrentStyle. GetReferencedFile caches downloaded files in the ASP.NET cache by
 * URL path. Width, End and Text expose query-string values to the page's markup, with a
 * text-length estimate when no width is given. Render sends the output as SVG with an XML
 * declaration ahead of it.
 */
using System;
using System.Web;
using System.IO;
using System.Net;
using System.Security;
using System.Xml.Serialization;
using SharpVectors.Dom.Svg;

/// <summary>
/// Root of the theme XML; XmlSerializer maps each public field to a child element of the same name,
/// and ID to an unqualified attribute.
/// </summary>
[XmlRoot(Namespace="", IsNullable=false)]
public class Theme
{
	public ThemeButton Button;
	public ThemeTab    Tab;
	public ThemeInput  Input;
	public ThemeRadioButton RadioButton;
	public ThemeComboBox    ComboBox;
	public ThemeListBox     ListBox;
	public ThemeCheckBox    CheckBox;
	[XmlAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
	public string ID;
}

public class ThemeButton
{
	public StyleType Enabled;
	public StyleType Disabled;
	public StyleType Highlight;
}

/// <summary>
/// Visual settings for one state of one control type; LoadTheme selects one of these into
/// CurrentStyle.
/// </summary>
public class StyleType
{
	public SliceType Slice;
	public ImageType Image;
	public string Font;
	public string Filters;
}

public class SliceType
{
	public int Left;
	public int Middle;
	public int Right;
}

public class ThemeCheckBox
{
	public StyleType Enabled;
	public StyleType Disabled;
	public StyleType Selected;
}

public class ThemeListBox
{
	public StyleType Enabled;
	public StyleType Disabled;
}

public class ThemeComboBox
{
	public StyleType Enabled;
	public StyleType Disabled;
}

public class ThemeRadioButton
{
	public StyleType Enabled;
	public StyleType Disabled;
	public StyleType Selected;
}

public class ThemeInput
{
	public StyleType Enabled;
	public StyleType Disabled;
	public StyleType Required;
}

public class ThemeTab
{
	public StyleType Enabled;
	public StyleType Disabled;
	public StyleType Highlight;
	public StyleType Selected;
}

/// <summary>
/// Inside Button, the nested enum of the same name takes precedence over this class.
/// </summary>
public class ImageType
{
	public string Url;
	public int    Height;
	public int    Width;
	public int    Center;
	public int		BaseLine;
}

namespace System.Art.Controls
{
	public class Page : System.Web.UI.Page
	{
		private StyleType fCurrentStyle;

		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
			// The content type and XML declaration are written before base rendering, so the page
			// markup goes out as a standalone SVG document.
			Response.ContentType="image/svg+xml";
			writer.WriteLine(@"<?xml version=""1.0"" standalone=""no""?>");
			base.Render(writer);
		}

		/// <summary>
		/// Downloads the resource at the URI and keeps it in the application cache, keyed by
		/// scheme, host and path. The key drops the query string and fragment, so URIs that differ
		/// only in those share one entry.
		/// </summary>
		public SharpVectors.Dom.Svg.File GetReferencedFile(Uri uri)
		{
			// Cache Down load files to save the effort
			if (Cache[uri.GetLeftPart(UriPartial.Path)] != null)
				return (SharpVectors.Dom.Svg.File)Cache[uri.GetLeftPart(UriPartial.Path)];

			WebRequest webReq = WebRequest.Create(uri);
			WebResponse webResp = webReq.GetResponse();

			try
			{
				Stream respStream = webResp.GetResponseStream();
				
				MemoryStream returnStream = new MemoryStream();					
				// Copies the response into memory 100 bytes at a time until Read returns 0 at the
				// end of the stream.
				byte [] readBuffer = new byte[100];
				int i = respStream.Read(readBuffer,0,100);
				while (i > 0)
				{
					returnStream.Write(readBuffer,0,i);
					i = respStream.Read(readBuffer,0,100);
				}

				SharpVectors.Dom.Svg.File file = new SharpVectors.Dom.Svg.File(returnStream, webResp.ContentType, uri);
				Cache[uri.GetLeftPart(UriPartial.Path)] = file;
				return file;
			}
			catch
			{
				// On any failure, the cache entry for this path is cleared before the exception is
				// rethrown, so the next call tries the download again.
				Cache.Remove(uri.GetLeftPart(UriPartial.Path));
				throw;
			}
			finally
			{
				// The response is closed on both success and failure; the file object was built
				// from the in-memory copy.
				webResp.Close();
			}
		}

		protected void LoadTheme(string  ThemeName)
		{
			string State = Request.QueryString["Style"];
			string Type  = Request.QueryString["Type"];

			// A missing or empty Style and Type fall back to the enabled button style.
			if ((State == "") || (State == null))
				State = "Enabled";

			if ((Type == "") || (Type == null))
				Type = "Button";

			XmlSerializer ser = new XmlSerializer(typeof(Theme));
			SharpVectors.Dom.Svg.File themeFile;

			// Themes are loaded over HTTP from the same scheme, host and port as the current
			// request.
			string url = Request.Url.GetLeftPart(UriPartial.Authority) + "/artforms/Themes/";
			themeFile = this.GetReferencedFile(new Uri(url + ThemeName));
			
			Theme Thm = (Theme) ser.Deserialize(themeFile.Stream);

			// A Type or State not listed below leaves CurrentStyle unchanged; for example,
			// Type=Input with Style=Required keeps whatever style was set before.
			switch(Type)
			{
				case "Button":
					switch(State)
					{
						case "Enabled":
							CurrentStyle = Thm.Button.Enabled;
							break;

						case "Disabled":
							CurrentStyle = Thm.Button.Disabled;
							break;
                						
						case "Highlight":
							CurrentStyle = Thm.Button.Highlight;
							break;
					}
					break;

				case "Tab":
					switch(State)
					{
						case "Enabled":
							CurrentStyle = Thm.Tab.Enabled;
							break;

						case "Disabled":
							CurrentStyle = Thm.Tab.Disabled;
							break;
                						
						case "Highlight":
							CurrentStyle = Thm.Tab.Highlight;
							break;

						case "Selected":
							CurrentStyle = Thm.Tab.Selected;
							break;
					}
					break;

				case "RadioButton":
					switch(State)
					{
						case "Enabled":
							CurrentStyle = Thm.RadioButton.Enabled;
							break;

						case "Disabled":
							CurrentStyle = Thm.RadioButton.Disabled;
							break;
                						
						case "Selected":
							CurrentStyle = Thm.RadioButton.Selected;
							break;
					}
					break;

				case "ComboBox":
					switch(State)
					{
						case "Enabled":
							CurrentStyle = Thm.ComboBox.Enabled;
							break;

						case "Disabled":
							CurrentStyle = Thm.ComboBox.Disabled;
							break;
					}
					break;

				case "ListBox":
					switch(State)
					{
						case "Enabled":
							CurrentStyle = Thm.ListBox.Enabled;
							break;

						case "Disabled":
							CurrentStyle = Thm.ListBox.Disabled;
							break;
					}
					break;

				case "CheckBox":
					switch(State)
					{
						case "Enabled":
							CurrentStyle = Thm.CheckBox.Enabled;
							break;

						case "Disabled":
							CurrentStyle = Thm.CheckBox.Disabled;
							break;
                						
						case "Selected":
							CurrentStyle = Thm.CheckBox.Selected;
							break;
					}
					break;

				case "Input":
					switch(State)
					{
						case "Enabled":
							CurrentStyle = Thm.Input.Enabled;
							break;

						case "Disabled":
							CurrentStyle = Thm.Input.Disabled;
							break;

					}
					break;
			}
			return;
		}

		public StyleType CurrentStyle
		{
			get{return fCurrentStyle;}
			set{fCurrentStyle = value;}
		}
		
		public string Width
		{
			get
			{
				string Result;
				if (Request.QueryString["width"] == null)
				{
					Result = DefaultWidth().ToString();
				}
				else
				{
					// SecurityElement.Escape replaces <, >, &, the double quote and the apostrophe
					// with XML entities, so the value can be written into SVG markup.
					Result = SecurityElement.Escape(Request.QueryString["width"].ToString());
				}
				return Result;
			}
		}

		public int End
		{
			get
			{
				// End is the numeric form of the width: SvgLength parses the value, and its Value
				// is truncated to int. Without a width, End matches the default estimate.
				int Result;
				if (Request.QueryString["width"] == null)
				{
					Result = DefaultWidth();
				}
				else
				{
					SvgLength len = new SvgLength(Request.QueryString["Width"].ToString(), null, SvgLengthDirection.Horizontal);
					Result = (int) len.Value;
				}
				return Result;
			}
		}

		public string Text
		{
			get
			{
				string Result;
				if (Request.QueryString["Text"] == null)
				{
					Result = "Default";
				}
				else
				{
					Result = SecurityElement.Escape(Request.QueryString["Text"].ToString());
				}
				return Result;
			}
		}

		/// <summary>
		/// Estimates width at 10 per character plus 10; for example, the default text Default (7
		/// characters) gives 80. Button.FormatObject uses the same formula.
		/// </summary>
		private int DefaultWidth()
		{
			string text = Request.QueryString["Text"];
			if (text == null)
				text = "Default";
			return (text.Length * 10) + 10;
		}
	}
}
