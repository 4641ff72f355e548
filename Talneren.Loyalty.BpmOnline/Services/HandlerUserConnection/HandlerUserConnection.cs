/*
 * Gives handlers a system-user connection that shares the caller's application and keeps the
 * caller's culture.
 */
using Terrasoft.Core;
using Terrasoft.Core.Configuration;

namespace Talneren.Loyalty.BpmOnline.Services.HandlerUserConnection
{
  public class HandlerUserConnection : IHandlerUserConnection
  {
    public HandlerUserConnection(UserConnection userConnection)
    {
      // Built on the caller's application connection, so it reaches the same application instance
      // while running as a separate connection.
      UserConnection = new SystemUserConnection(userConnection.AppConnection);
      UserConnection.Initialize();
      UserConnection.Login("", null, true);
      // The culture is copied last, so localized data read through this connection matches the
      // calling user.
      UserConnection.CurrentUser.SysCultureId = userConnection.CurrentUser.SysCultureId;
    }
    public SystemUserConnection UserConnection { get; }
  }
}
