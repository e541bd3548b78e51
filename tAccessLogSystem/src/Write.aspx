<%@ Page language="c#" Inherits="tAccessLogSystem.Write" AutoEventWireup="false" %>
