<%@ Page Language="C#" Codebehind="Index.aspx.cs" AutoEventWireup="false" Inherits="fCMS.Web.Index" ValidateRequest="false" %>
