<%@ Application Codebehind="Global.asax.cs" Inherits="EVMETOR.ESHOP5.PosApi.WebApiApplication" Language="C#" %>
