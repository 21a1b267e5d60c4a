<%@ Application Inherits="xmlbysql.Global" %>
