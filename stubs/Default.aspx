<%@ Page Language="C#" %>
<%@ Register TagPrefix="module" Namespace="jalbeLia.API.DNN" Assembly="jalbeLia.API.DNN" %>
<!-- The stand-in portal page: showing the module runs its OnInit, which sets up the API's container. -->
<html>
<body>
    <form runat="server">
        <module:jalbeLiaModuleBase runat="server" />
    </form>
</body>
</html>
