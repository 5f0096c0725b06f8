<%@ Application Inherits="AskCode.MvcApplication" Language="C#" %>
