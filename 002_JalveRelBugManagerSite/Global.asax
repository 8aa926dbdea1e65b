<%@ Application Inherits="JalveRel.BugManagerSite.Global" %>
