<%@ Page Language="C#" Inherits="System.Art.Controls.Page" ValidateRequest="false" %>
<%@ Import Namespace="System.Security" %>
<svg xmlns="http://www.w3.org/2000/svg" width="<%= Width %>" height="<%= SecurityElement.Escape(Request.QueryString["Height"]) %>">
	<text y="50%" dy=".35em" font-family="<%= SecurityElement.Escape(Request.QueryString["FontName"]) %>" font-size="<%= SecurityElement.Escape(Request.QueryString["FontSize"]) %>"><%= Text %></text>
</svg>
