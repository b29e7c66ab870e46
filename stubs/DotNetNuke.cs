// Stand-in for the DNN host (not served here): the DotNetNuke types this module uses, with only the members it calls.
// Users live in memory; signing in gives the browser a random token cookie that Global maps back to the user.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using System.Web;
using System.Web.Http;
using System.Web.UI;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;

namespace DotNetNuke.Web.Api
{
    public interface IServiceRouteMapper
    {
        void RegisterRoutes(IMapRoute mapRouteManager);
    }

    public interface IMapRoute
    {
        void MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces);
    }

    public class DnnApiController : ApiController
    {
        public UserInfo UserInfo
        {
            get { return (UserInfo)((HttpContextBase)Request.Properties["MS_HttpContext"]).Items["UserInfo"]; }
        }

        /// <summary>
        /// This stub gives a new PortalSettings per controller, so PortalId is 0 and PortalName is
        /// null, unlike DNN, which supplies the current portal's settings.
        /// </summary>
        public PortalSettings PortalSettings { get; } = new PortalSettings();
    }
}

namespace DotNetNuke.Entities.Portals
{
    public class PortalSettings
    {
        public int PortalId { get; set; }
        public string PortalName { get; set; }
    }
}

namespace DotNetNuke.Entities.Modules
{
    public class PortalModuleBase : UserControl
    {
    }
}

namespace DotNetNuke.Entities.Profile
{
    public class ProfilePropertyDefinition
    {
        public string PropertyValue { get; set; }
    }
}

namespace DotNetNuke.Security.Membership
{
    public enum UserCreateStatus
    {
        Success,
        InvalidPassword,
        DuplicateDisplayName,
        DuplicateEmail,
        DuplicateUserName,
        UsernameAlreadyExists,
        UserAlreadyRegistered,
        UnexpectedError
    }
}

namespace DotNetNuke.Entities.Users
{
    public class UserInfo
    {
        public int UserID { get; set; }
        public int PortalID { get; set; }
        public bool IsSuperUser { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        public string[] Roles { get; set; } = new string[0];
        public UserMembership Membership { get; set; }
        public UserProfile Profile { get; } = new UserProfile();

        public bool IsInRole(string role)
        {
            return Roles.Contains(role);
        }
    }

    public class UserMembership
    {
        public UserMembership(UserInfo user)
        {
        }

        public string Password { get; set; }
        public bool Approved { get; set; }
    }

    public class UserProfile
    {
        public Dictionary<string, ProfilePropertyDefinition> ProfileProperties { get; } = new Dictionary<string, ProfilePropertyDefinition>();

        public string this[string propertyName]
        {
            get { return ProfileProperties.ContainsKey(propertyName) ? ProfileProperties[propertyName].PropertyValue ?? "" : ""; }
        }

        public void SetProfileProperty(string propertyName, string propertyValue)
        {
            ProfileProperties[propertyName] = new ProfilePropertyDefinition { PropertyValue = propertyValue };
        }
    }

    public static class UserController
    {
        public const string TokenCookie = "authentication";
        private static readonly List<UserInfo> Users = new List<UserInfo>();
        private static readonly Dictionary<string, UserInfo> SignedIn = new Dictionary<string, UserInfo>();

        public static UserCreateStatus CreateUser(ref UserInfo user)
        {
            lock (Users)
            {
                var created = user;
                if ((user.Membership.Password ?? "").Length < 7)
                    return UserCreateStatus.InvalidPassword;
                if (Users.Any(u => u.Username == created.Username))
                    return UserCreateStatus.DuplicateUserName;
                if (Users.Any(u => u.Email == created.Email))
                    return UserCreateStatus.DuplicateEmail;
                user.UserID = Users.Count + 1;
                Users.Add(user);
                return UserCreateStatus.Success;
            }
        }

        /// <summary>
        /// This stub ignores portalId, portalName, ip and createPersistentCookie, so the cookie
        /// never outlives the browser session, unlike DNN, which honours the persistent-cookie
        /// choice.
        /// </summary>
        public static void UserLogin(int portalId, UserInfo user, string portalName, string ip, bool createPersistentCookie)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (SignedIn) SignedIn[token] = user;
            HttpContext.Current.Response.Cookies.Add(new HttpCookie(TokenCookie, token) { HttpOnly = true });
        }

        // The site's part: the user that a request's token cookie belongs to, else null.
        public static UserInfo GetSignedInUser(string token)
        {
            UserInfo user;
            lock (SignedIn) return token != null && SignedIn.TryGetValue(token, out user) ? user : null;
        }
    }
}

namespace DotNetNuke.Services.Mail
{
    public static class Mail
    {
        // Sends through SmtpClient as Web.config sets it. Mono's SmtpClient reads the host from there but not the
        // delivery method, so that is set here; a relative pickup folder lies under the site.
        public static void SendEmail(string fromAddress, string senderAddress, string toAddress, string subject, string body, List<Attachment> attachments)
        {
            var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (var message = new MailMessage(fromAddress, toAddress, subject, body) { Sender = new MailAddress(senderAddress) })
            using (var client = new SmtpClient())
            {
                attachments.ForEach(message.Attachments.Add);
                if (settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    client.DeliveryMethod = settings.DeliveryMethod;
                    client.PickupDirectoryLocation = Path.Combine(HttpRuntime.AppDomainAppPath, settings.SpecifiedPickupDirectory.PickupDirectoryLocation);
                }
                client.Send(message);
            }
        }
    }
}
