<%@ Application Inherits="Stubs.Global" Language="C#" %>
