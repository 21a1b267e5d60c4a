<%@ Page language="c#" Inherits="xmlbysql.Engine" AutoEventWireup="false" %>
