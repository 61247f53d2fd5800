<%@ Application Codebehind="WebApiApplication.cs" Inherits="backManament_aspnet.WebApiApplication" Language="C#" %>
