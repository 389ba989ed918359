<%@ Application Codebehind="Global.asax.cs" Inherits="fCMS.Web.Global" %>
