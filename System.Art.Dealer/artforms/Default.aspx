<%@ Page Language="C#" %>
<html>
<body>
	<form runat="server">
		<art:Button ID="Save" runat="server" Text="Save" BackColor="White" Confirmation="Save 'all' changes?" />
		<art:Label ID="Title" runat="server" Text="Hello" />
	</form>
</body>
</html>
