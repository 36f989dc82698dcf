<%@ Page Language="C#" Inherits="System.Art.Controls.Page" ValidateRequest="false" %>
<script runat="server">
	// One slice of the theme's image: the part at "from" of "part" pixels, stretched to x..x+width.
	string Slice(int x, int width, int from, int part)
	{
		ImageType image = CurrentStyle.Image;
		return String.Format("<svg x=\"{0}\" width=\"{1}\" height=\"{4}\" viewBox=\"{2} 0 {3} {4}\" preserveAspectRatio=\"none\"><image width=\"{5}\" height=\"{4}\" xlink:href=\"{6}\"/></svg>",
			x, width, from, part, image.Height, image.Width, image.Url);
	}
</script>
<% LoadTheme(Request.QueryString["Theme"]); SliceType slice = CurrentStyle.Slice; bool center = CurrentStyle.Image.Center != 0; %>
<svg xmlns="http://www.w3.org/2000/svg" xmlns:xlink="http://www.w3.org/1999/xlink" width="<%= Width %>" height="<%= CurrentStyle.Image.Height %>">
	<g<%= String.IsNullOrEmpty(CurrentStyle.Filters) ? "" : " filter=\"" + CurrentStyle.Filters + "\"" %>>
		<%= Slice(0, slice.Left, 0, slice.Left) %>
		<%= Slice(slice.Left, End - slice.Left - slice.Right, slice.Left, slice.Middle) %>
		<%= Slice(End - slice.Right, slice.Right, slice.Left + slice.Middle, slice.Right) %>
		<text x="<%= center ? End / 2 : slice.Left %>" y="<%= CurrentStyle.Image.BaseLine %>" text-anchor="<%= center ? "middle" : "start" %>" font="<%= CurrentStyle.Font %>"><%= Text %></text>
	</g>
</svg>
