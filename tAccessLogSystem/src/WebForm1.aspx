<%@ Page language="c#" Inherits="tAccessLogSystem.WebForm1" AutoEventWireup="false" %>
<html>
<head><title>tAccessLogSystem</title></head>
<body>
<form runat="server">
<asp:Label id="LabelTargetURL" runat="server" />
<asp:DataGrid id="DataGridLog" runat="server" AllowSorting="True" />
<asp:Button id="ButtonDonwloadCsv" runat="server" Text="CSV" />
</form>
</body>
</html>
