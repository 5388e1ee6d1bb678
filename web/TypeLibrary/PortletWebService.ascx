<%@ Control Language="C#" AutoEventWireup="true" Inherits="TypeLibrary_PortletWebService" %>
