<%@ WebService Language="C#" CodeBehind="Service1.asmx.cs" Class="AcreditacionWS.Service1" %>
