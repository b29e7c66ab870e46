<%-- The stand-in DNN site: see Global.cs. --%>
<%@ Application Inherits="Stubs.Global" Language="C#" %>
