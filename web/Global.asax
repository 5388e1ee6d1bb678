<%@ Application Language="C#" Inherits="PelsaTia.Global" %>
