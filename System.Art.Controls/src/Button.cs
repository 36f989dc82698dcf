/*
 * Renders a server-side image button whose picture comes from an image handler. Each setter that
 * affects appearance (Text, Width, Height, BackColor, Theme, Format, Enabled) rebuilds the handler
 * URL through FormatObject, which packs those values into a query string. fState carries the
 * visual state into that query. OnPreRender briefly switches fState to Highlight to build the
 * rollover URL, then restores it. GetHashName joins the control ID, a SHA-1 hex digest of the same
 * query string and the format as an extension.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Web.UI.WebControls;

namespace System.Art.Controls
{
	[ToolboxData("<{0}:Button runat=server></{0}:Button>")]
	[DefaultProperty("Text")]	
	[Serializable()]
	public class Button : ImageButton
	{
		public enum ImageType
		{
			JPG=0,
			PNG=1
		}

		/// <summary>
		/// Every image URL starts with this handler path, and FormatObject's query string is
		/// appended directly after the question mark.
		/// </summary>
		private const string IMAGE_HANDLER = "/artforms/ArtDealer.ashx?";
		/// <summary>
		/// Style value sent to the handler; Enabled sets it, and OnPreRender changes it only
		/// briefly.
		/// </summary>
		private string	fState   = "Enabled";
		private bool	fEnabled = true;
		private bool	fHover	 = true;
		private string	fTheme	 = null;

		public StyleType CurrentStyle;

		private string fConfirmation = null;
		private string fText;
		private ImageType fFormat;

		[Category("Image"), Description("Image format")]
		public ImageType Format
		{
			set
			{
				fFormat = value;
				base.ImageUrl = IMAGE_HANDLER + FormatObject();
			}
			get{return fFormat;}
		}

		/// <summary>
		/// Emits the alpha, red, green and blue components as four separate query parameters, each
		/// a decimal 0-255 value; for example, opaque white gives A=255, R=255, G=255 and B=255.
		/// </summary>
		private string GetArgbString(Color colorValue)
		{	
			return "&BackColorA=" + colorValue.A.ToString() + "&BackColorR=" + colorValue.R.ToString() + "&BackColorG=" + colorValue.G.ToString() + "&BackColorB=" + colorValue.B.ToString();
		}

		/// <summary>
		/// Hashes the UTF-16 bytes of the input with SHA-1 and returns 40 uppercase hex characters,
		/// because the digest is 20 bytes.
		/// </summary>
		public string GetHashString(string inputValue)
		{
			// Convert the input string to a byte array and compute the hash.
			byte [] bytes = BytesFromString( inputValue );
			SHA1Managed h = new SHA1Managed();
			byte[] data = h.ComputeHash( bytes );
			return BytesToHexString( data );
		}

		private byte[] BytesFromString( string stringValue )
		{
			// Use unicode encoding to return the bytes.
			UnicodeEncoding encoding = new UnicodeEncoding();
			return encoding.GetBytes( stringValue );
		}

		private string BytesToHexString( byte[] byteArray )
		{
			// A capacity of 40 holds exactly two hex digits for each of the 20 SHA-1 bytes.
			StringBuilder sb = new StringBuilder( 40 );
			foreach( byte b in byteArray )
			{
				sb.AppendFormat( b.ToString( "x2" ).ToUpper() );
			}
			return sb.ToString();
		}

		private string BytesToString( byte[] byteArray )
		{
			UnicodeEncoding encoding = new UnicodeEncoding();
			return encoding.GetString(  byteArray );
		}

		protected string GetHashName()
		{
			// The hash covers the full query string, so any change to text, size, theme, state,
			// format or color yields a different name; for example, ID btn1 in PNG format gives
			// btn1, then the digest, then .PNG.
			return this.ID + GetHashString(FormatObject()) + "." + fFormat.ToString();
		}

		[Browsable(true), Category("Image")]
		public override string ImageUrl
		{
			// The getter returns no stored value; it rebuilds the URL from the current properties
			// on each read.
			get{return IMAGE_HANDLER + FormatObject();}
		}

		[Browsable(true),
		 Category("Behavior"),
		 DefaultValue(true),
		 Description("Allow Rollover Effect")]
		public bool AllowRollover
		{
			set{fHover = value;}
			get{return fHover;}
		}

		[Category("Behavior"), DefaultValue(true),
		 Browsable(true)]
		public override bool Enabled
		{
			set
			{
				fEnabled = value;
				// The local flag and the base flag are kept in step, so the base control's own
				// enabled state matches the image state.
				base.Enabled = value;
				if (fEnabled)
					fState = "Enabled";
				else
					fState = "Disabled";

				base.ImageUrl = IMAGE_HANDLER + FormatObject();
			}
			get{return fEnabled;}
		}

		[Category("Image"),
		 Editor(typeof(FileNameEditor), typeof(UITypeEditor)),
		 Description("Theme file for use in generating image")]
		public string Theme
		{
			set
			{
				// Keeps only the part after the last backslash, so Themes\Blue.theme becomes
				// Blue.theme; with no backslash, LastIndexOf gives -1 and the whole value is kept.
				fTheme = value.Substring(value.LastIndexOf("\\") +  1);
				base.ImageUrl = IMAGE_HANDLER + FormatObject();
			}
			get{return fTheme;}
		}

		[Browsable(true), Bindable(true)]
		public string Text
		{
			set
			{
				fText = value;
				base.ImageUrl = IMAGE_HANDLER + FormatObject();
			}
			get{return fText;}
		}

		public override Unit Width
		{
			set
			{
				base.Width = value;
				base.ImageUrl = IMAGE_HANDLER + FormatObject();
			}
			get{return base.Width;}
		}

		[Browsable(true),DefaultValue("34px")]
		public override Unit Height
		{
			set
			{
				base.Height = value;
				base.ImageUrl = IMAGE_HANDLER + FormatObject();
			}
			get{return base.Height;}
		}

		[Category("Image")]
		public override Color BackColor
		{
			set
			{
				base.BackColor = value;
				base.ImageUrl = IMAGE_HANDLER + FormatObject();
			}
			get{return base.BackColor;}
		}

		[Browsable(false)]
		public override Color ForeColor
		{
				// Setting the foreground color is ignored, so the getter always reports the base
				// value.
				set{return;}		// Dont do anything
			get{return base.ForeColor;}
		}

		[Browsable(true),
		 Category("Behavior"),
		 Description("Message used for prompting user before postback")]
		public string Confirmation
		{
			set{fConfirmation = value;}
			get{return fConfirmation;}
		}

		private string FormatObject()
		{
			string Result;
			string MyText, MyWidth, MyTheme, MyHeight;

			// Without Text, the unique ID becomes the caption, so the width estimate below still
			// has a string to measure.
			if (this.Text == null)
				MyText = this.UniqueID;
			else
				MyText = this.Text;

			// An unset Width prints as an empty string, and the width is then estimated at 10 per
			// character plus 10; for example, OK gives 30.
			if (this.Width.ToString() == "")
				MyWidth = ((MyText.Length * 10) + 10).ToString();
			else
				MyWidth = this.Width.ToString();

			if ((this.Theme == null) || (this.Theme == ""))
				MyTheme = "Standard.theme";
			else
				MyTheme = this.Theme;

			if (this.Height.ToString() == "")
				MyHeight = "26px";
			else
				MyHeight = this.Height.ToString();

			Result  = "Id=" + this.UniqueID;
			// Text and theme are URL-encoded because they may contain spaces or ampersands; width,
			// height and the other values are appended as they are.
			Result += "&Text="  + HttpUtility.UrlEncode(MyText);
			Result += "&Height=" + MyHeight;
			Result += "&Width=" + MyWidth; 
			Result += "&Theme=" + HttpUtility.UrlEncode(MyTheme); 
			Result += "&Type=Button&Style=" + fState;
			Result += "&ImageType=" + this.fFormat.ToString();
			Result += "&BackColor=" + GetArgbString(this.BackColor);

			return Result;
		}

		protected override void OnPreRender(EventArgs e)
		{
			if ((AllowRollover) && (this.Enabled))
			{
				// The mouse-out image is captured first, while fState still holds the normal
				// state.
				Attributes["onMouseOut"]  = "this.src='" + this.ImageUrl + "';";
				// Switching fState for the next FormatObject call only yields the highlight URL;
				// it is reset below so that later URLs use the Enabled state.
				fState = "Highlight";
				Attributes["onMouseOver"] = "this.src='" + IMAGE_HANDLER + FormatObject() + "';";
				if ((Confirmation != null) && (Confirmation != ""))
				{
					// Backslashes are doubled before apostrophes are escaped, so the backslashes
					// added for apostrophes are not doubled again; for example, it's becomes it\'s
					// inside the JavaScript string literal.
					string escapedConfirmation = Confirmation.Replace("\\", "\\\\").Replace("'", "\\'");
					Attributes["onClick"] = "return confirm('" + escapedConfirmation + "');";
				}
				fState = "Enabled";
			}
			else if (Enabled == false)
			{
				// Returning false from the click handler stops the browser from submitting the
				// form.
				Attributes["onClick"] = "return(false);";
			}
			base.OnPreRender (e);
		}
	}
}
