/*
 * Holds the user name and password handed to the shared-path connect call.
 */
using System;
namespace SOLDERA.Common.API.ReomteIO
{
    public class UserNetAccess
    {
        public String NetUserName { get; set; }

        public String NetPassword { get; set; }
    }
}
