/*
 * Renders the label as an img tag whose src is an image handler URL, so the text is drawn
 * server-side as a picture. Render calls FormatObject, which fills in default text, font and size
 * before building the query string. GetArgbString appends the four background color channels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;

namespace System.Art.Controls
{
	public class Label : System.Web.UI.WebControls.Label
	{
		
		private const string IMAGE_HANDLER="/artforms/ArtDealer.ashx?";
	
	
		/// <summary>
		/// The numeric values are fixed, but only the names reach the query string through
		/// ToString.
		/// </summary>
		public enum ImageType
		{
			PNG=0,
			JPG=1
		}
		
		private ImageType fFormat;
		
		#region Properties
		
		[Category("Image"),Description("Image format")]
		public ImageType Format
		{
			get
			{
				return fFormat;
			}
			set
			{
				fFormat=value;
			}
		}
		#endregion
		
		
		#region Private Methods
		
		/// <summary>
		/// An empty Font.Size, Width or Height converts to an empty string, which is what triggers
		/// each default below.
		/// </summary>
		private string  FormatObject()
		{
			string tWidth, tHeight, tText;
			
			tText=this.Text;
			string tFontName=this.Font.Name;
			string tFontSize=this.Font.Size.ToString();
			
			if (tFontSize=="")
			{
				tFontSize="10px";
			}
            
            if (tFontName == "" || tFontName == null)
            {
                tFontName = "Arial";
            }
            
			if (tText==null)
			{
				tText=this.UniqueID;
			}
			
			// WIDTH: set to length of text
			if (this.Width.ToString()=="")
			{
				// The width is estimated at ten units per character plus ten, so "Hello" gives 60.
				tWidth= ((tText.Length*10)+10).ToString();
			}
			else
			{
				tWidth=this.Width.ToString();
			}
			
			
			if (this.Height.ToString()=="")
			{
				tHeight="14px";
			}
			else
			{
				tHeight=this.Height.ToString();
			}
            			
            
			// Only the text is URL-encoded; the font name and sizes are appended as they are.
			return "Id="+ this.UniqueID + "&Text=" +System.Web.HttpUtility.UrlEncode(tText)+ "&Height=" +tHeight +"&Width=" +tWidth + "&Type=Label&ImageType="+this.fFormat.ToString()+"&FontName="+tFontName+"&FontSize="+tFontSize+"&BackColor="+GetArgbString(this.BackColor);
		}
		
		private string GetArgbString(Color colorValue)
		{
			return "&BackColorA=" +colorValue.A.ToString() +"&BackColorR="+colorValue.R.ToString()+"&BackColorG="+colorValue.G.ToString()+"&BackColorB="+colorValue.B.ToString();
		}
		#endregion
		
		#region Events
		protected override void  OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
        }


        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            // The src is wrapped in single quotes.
            output.Write("<img src='" + IMAGE_HANDLER + FormatObject() + "'>");

        }
                
                
        #endregion
    }	
}
