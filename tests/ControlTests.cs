/*
 * Checks the query strings that the Button and Label controls build for ArtDealer.ashx, with no
 * server running. Each test sets properties and compares the exact expected text, so parameter
 * order and encoding both matter. Disabling goes through a property descriptor, and a nested
 * subclass reaches the protected pre-render step so its attributes can be read.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using Xunit;

namespace System.Art.Tests
{
	public class ControlTests
	{
		[Fact]
		public void ButtonImageUrlCarriesEveryProperty()
		{
			Controls.Button button = new Controls.Button { ID = "Go" };
			button.Text = "Go on";
			button.Width = Unit.Pixel(80);
			button.Height = Unit.Pixel(30);
			button.Theme = @"C:\themes\Blue.theme";
			button.Format = Controls.Button.ImageType.PNG;
			button.BackColor = Color.FromArgb(1, 2, 3, 4);
			Disable(button);

			// Per the expected text, Theme keeps only the file name of its path, and BackColor's
			// ARGB parts 1,2,3,4 follow an empty BackColor= as A, R, G, B.
			Assert.Equal("/artforms/ArtDealer.ashx?Id=Go&Text=Go+on&Height=30px&Width=80px&Theme=Blue.theme&Type=Button&Style=Disabled"
				+ "&ImageType=PNG&BackColor=&BackColorA=1&BackColorR=2&BackColorG=3&BackColorB=4", button.ImageUrl);
		}

		[Fact]
		public void ButtonWithoutTextDrawsItsIdAndSizesToIt()
		{
			Controls.Button button = new Controls.Button { ID = "Submit" };

			// With no Text, the ID is sent as the text; the defaults are 26px high, Width 70 with
			// no unit, Standard.theme, JPG, and a transparent black back colour.
			Assert.Equal("/artforms/ArtDealer.ashx?Id=Submit&Text=Submit&Height=26px&Width=70&Theme=Standard.theme&Type=Button&Style=Enabled"
				+ "&ImageType=JPG&BackColor=&BackColorA=0&BackColorR=0&BackColorG=0&BackColorB=0", button.ImageUrl);
		}

		[Fact]
		public void DisabledButtonNeitherRollsOverNorPostsBack()
		{
			PreRenderedButton button = new PreRenderedButton { ID = "Off", Confirmation = "Sure?" };
			Disable(button);
			button.RunPreRender();

			// A disabled button cancels its click outright, so the Confirmation prompt never runs,
			// and it gets no rollover handler.
			Assert.Equal("return(false);", button.Attributes["onClick"]);
			Assert.Null(button.Attributes["onMouseOver"]);
			Assert.Contains("&Style=Disabled&", button.ImageUrl);
		}

		// Sets Enabled as a page's markup does. Under Mono, ImageButton declares Enabled anew, so a
		// direct call compiled against .NET's reference assemblies would miss Button's setter.
		private static void Disable(Controls.Button button)
		{
			TypeDescriptor.GetProperties(button)["Enabled"].SetValue(button, false);
		}

		/// <summary>
		/// Subclass only to call the protected OnPreRender, where the button's client attributes
		/// are set.
		/// </summary>
		private class PreRenderedButton : Controls.Button
		{
			public void RunPreRender()
			{
				OnPreRender(EventArgs.Empty);
			}
		}

		[Fact]
		public void GetHashStringIsUpperHexSha1OfUtf16Bytes()
		{
			// SHA-1 of "abc" as UTF-16LE bytes, worked out with Python's hashlib.
			Assert.Equal("9F04F41A848514162050E3D68C1A7ABB441DC2B5", new Controls.Button().GetHashString("abc"));
		}

		[Fact]
		public void LabelRendersOnlyAnImageWithDefaults()
		{
			Controls.Label label = new Controls.Label { ID = "Title", Text = "Hi you" };

			// Unlike the button, a label sends no Theme or Style, and its whole output is one img
			// tag with a single-quoted src.
			Assert.Equal("<img src='/artforms/ArtDealer.ashx?Id=Title&Text=Hi+you&Height=14px&Width=70&Type=Label&ImageType=PNG"
				+ "&FontName=Arial&FontSize=10px&BackColor=&BackColorA=0&BackColorR=0&BackColorG=0&BackColorB=0'>", Render(label));
		}

		[Fact]
		public void LabelRendersItsFontSizeAndColour()
		{
			Controls.Label label = new Controls.Label { ID = "Title", Text = "Hi", Width = Unit.Pixel(90), Height = Unit.Pixel(20) };
			label.Font.Name = "Verdana";
			label.Font.Size = FontUnit.Point(12);
			label.BackColor = Color.White;
			label.Format = Controls.Label.ImageType.JPG;

			// Pixel sizes gain a px suffix, and a 12-point font keeps its unit as 12pt.
			Assert.Equal("<img src='/artforms/ArtDealer.ashx?Id=Title&Text=Hi&Height=20px&Width=90px&Type=Label&ImageType=JPG"
				+ "&FontName=Verdana&FontSize=12pt&BackColor=&BackColorA=255&BackColorR=255&BackColorG=255&BackColorB=255'>", Render(label));
		}

		private static string Render(Control control)
		{
			StringWriter text = new StringWriter();
			control.RenderControl(new HtmlTextWriter(text));
			return text.ToString();
		}
	}
}
