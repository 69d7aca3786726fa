<%@ WebService Language="C#" Class="KUService.KUService1" %>
