<%@ Page Language="C#" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="AspAssemblyLoader" %>
<%@ Import Namespace="Lantedor.Mobile.Common.Ccr" %>
<%@ Import Namespace="Lantedor.Mobile.Common.AspNetMonitor" %>
<%@ Import Namespace="Lantedor.Mobile.Common.AspNetMonitor.CcrMessages" %>
<%@ Import Namespace="Lantedor.Mobile.Net.SDL" %>
<script runat="server">
    // The web admin page: logon of the administrator (checked by the server's web server), then the server's
    // state, its REST API sessions and its security log. Requests reach the server through the task manager
    // that the ASP.NET host put in this domain.
    private ICrossAppDomainTaskManager TaskManager
    {
        get { return (ICrossAppDomainTaskManager)AppDomain.CurrentDomain.GetData(AppDomainVariables.DefaultAspNetTaskManagerName); }
    }

    protected string Error = string.Empty;
    protected MonitorSession Monitor;
    protected ServerState State;
    protected RestApiSession[] Sessions = new RestApiSession[0];
    protected Lantedor.Mobile.Common.HttpErrorInfo[] HttpErrors = new Lantedor.Mobile.Common.HttpErrorInfo[0];
    protected Lantedor.Mobile.Common.InvalidCredentialInfo[] InvalidCredentials = new Lantedor.Mobile.Common.InvalidCredentialInfo[0];
    protected Lantedor.Mobile.Common.HealthData[] Health = new Lantedor.Mobile.Common.HealthData[0];

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.HttpMethod == "POST" && Request.Form["logout"] != null)
        {
            Session.Remove("monitor");
        }
        else if (Request.HttpMethod == "POST")
        {
            var logon = (MonitorLogonAction)TaskManager.Execute(new MonitorLogonAction(Request.Form["user"] ?? string.Empty, Request.Form["password"] ?? string.Empty, Request.UserHostAddress));
            if (logon.Result != null)
            {
                Session["monitor"] = logon.Result;
            }
            else
            {
                Error = logon.Timeout ? "The server did not answer." : logon.Error.Message;
            }
        }
        Monitor = Session["monitor"] as MonitorSession;
        if (Monitor != null)
        {
            State = ((GetServerStateAction)TaskManager.Execute(new GetServerStateAction())).Result;
            RestApiSessions sessions = ((GetRestApiSessionsCommand)TaskManager.Execute(new GetRestApiSessionsCommand())).Result;
            Sessions = sessions == null ? Sessions : sessions.Sessions;
            HttpErrors = ((GetAllHttpErrorsCommand)TaskManager.Execute(new GetAllHttpErrorsCommand())).Result ?? HttpErrors;
            InvalidCredentials = ((GetAllInvalidCredentialsCommand)TaskManager.Execute(new GetAllInvalidCredentialsCommand())).Result ?? InvalidCredentials;
            Health = ((Lantedor.Mobile.Common.GetHealthDataCommand)TaskManager.Execute(new Lantedor.Mobile.Common.GetHealthDataCommand())).Result ?? Health;
        }
    }
</script>
<html>
<head><title>Mobile Server Admin</title></head>
<body>
<% if (Monitor == null) { %>
  <h1>Mobile Server Admin</h1>
  <form method="post" action="">
    <p id="error"><%= Server.HtmlEncode(Error) %></p>
    <label>User <input name="user" /></label>
    <label>Password <input name="password" type="password" /></label>
    <input type="submit" value="Log on" />
  </form>
<% } else { %>
  <h1>Server state</h1>
  <form method="post" action=""><input type="submit" name="logout" value="Log off <%= Server.HtmlEncode(Monitor.UserName) %>" /></form>
  <p id="state">CPU <%= State == null ? 0 : State.CpuLevel %>% - REST API sessions <%= State == null ? 0 : State.ApiSessionsCount %></p>
  <h2>Health</h2>
  <table id="health">
  <% foreach (var health in Health) { %>
    <tr><td><%= health.Id %></td><td><%= health.State %></td><td><%= health.Message == null ? string.Empty : Server.HtmlEncode(health.Message.ToString()) %></td></tr>
  <% } %>
  </table>
  <h2>Sessions</h2>
  <table id="sessions">
  <% foreach (RestApiSession s in Sessions) { %>
    <tr><td><%= Server.HtmlEncode(s.UserName) %></td><td><%= Server.HtmlEncode(s.RemoteIP) %></td><td><%= Server.HtmlEncode(s.DeviceType) %></td><td><%= Server.HtmlEncode(s.DeviceName) %></td><td><%= s.ExpiresUtc.ToString("s") %></td></tr>
  <% } %>
  </table>
  <h2>Security log</h2>
  <table id="httpErrors">
  <% foreach (var error in HttpErrors.Reverse()) { %>
    <tr><td><%= error.Time.ToString("s") %></td><td><%= error.StatusCode %></td><td><%= Server.HtmlEncode(error.Target) %></td><td><%= Server.HtmlEncode(error.Source) %></td></tr>
  <% } %>
  </table>
  <table id="invalidCredentials">
  <% foreach (var credential in InvalidCredentials.Reverse()) { %>
    <tr><td><%= credential.Time.ToString("s") %></td><td><%= Server.HtmlEncode(credential.User) %></td><td><%= Server.HtmlEncode(credential.Target) %></td><td><%= Server.HtmlEncode(credential.Source) %></td></tr>
  <% } %>
  </table>
<% } %>
</body>
</html>
