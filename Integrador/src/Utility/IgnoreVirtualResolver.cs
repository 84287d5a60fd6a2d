/*
 * A Newtonsoft.Json contract resolver that marks a property as ignored when its getter is virtual
 * and not final.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace Integrador.Utility
{
    class IgnoreVirtualResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var jProperty = base.CreateProperty(member, memberSerialization);
            // Fields give a null PropertyInfo and are returned as the base resolver built them.
            var pInfo = member as PropertyInfo;

            // The IsFinal check keeps sealed overrides and plain interface implementations, which
            // the runtime marks virtual and final.
            if (pInfo != null && pInfo.GetGetMethod() != null && pInfo.GetGetMethod().IsVirtual && !pInfo.GetGetMethod().IsFinal)
            {
                jProperty.Ignored = true;
            }

            return jProperty;
        }
    }
}
