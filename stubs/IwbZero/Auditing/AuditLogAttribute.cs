// Stands in for the IwbZero framework: names a service or method in the audit log.
using System;

namespace IwbZero.Auditing
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class AuditLogAttribute : Attribute
    {
        public AuditLogAttribute(string name, string subName = null)
        {
            Name = name;
            SubName = subName;
        }

        public string Name { get; }

        public string SubName { get; }
    }
}
