<%@ Application Language="C#" Inherits="Tellera.Manager.Service.Global" %>
