// Stand-in for Weborb.Service.SetClientClassMemberName (WebORB, used by the Backendless SDK): the column name a member is saved under.
using System;

namespace Weborb.Service
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SetClientClassMemberName : Attribute
    {
        public SetClientClassMemberName(string clientClassMemberName) { ClientClassMemberName = clientClassMemberName; }
        public string ClientClassMemberName { get; }
    }
}
