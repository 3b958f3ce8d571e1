// Stand-in for System.DirectoryServices.AccountManagement, a directory (sign-in) service that Mono
// does not ship. It holds only the members GenericUtilities calls and answers with the local account.
using System;

namespace System.DirectoryServices.AccountManagement
{
    public class UserPrincipal
    {
        public static UserPrincipal Current
        {
            get { return new UserPrincipal { Name = Environment.UserName, SamAccountName = Environment.UserName }; }
        }

        public string Name { get; private set; }
        public string SamAccountName { get; private set; }
        public string EmailAddress { get; private set; }
    }
}
