<%@ Page Language="C#" MasterPageFile="~/Site.master" Inherits="DefaultPage" AutoEventWireup="false" %>
