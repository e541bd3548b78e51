<%@ Application Inherits="tAccessLogSystem.Global" %>
