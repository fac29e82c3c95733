/*
 * Builds the permission tree from the constant fields of PermissionNames by reflection, making
 * each dotted name a child of the name before its last dot.
 */
using System.Collections.Generic;
using System.Reflection;
using Abp.Authorization;

namespace WeOnlineApp.Authorization
{
    /// <summary>Defines every name of <see cref="PermissionNames"/> as a tree under "Pages".</summary>
    public class WeOnlineAppAuthorizationProvider : AuthorizationProvider
    {
        public override void SetPermissions(IPermissionDefinitionContext context)
        {
            // Holds each created permission by name, so that a later name can find its parent.
            var defined = new Dictionary<string, Permission>();
            foreach (var field in typeof(PermissionNames).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // Only constant fields have a raw constant value, so every public static field
                // here must be a const string.
                var name = (string)field.GetRawConstantValue();
                var cut = name.LastIndexOf('.');
                // A name without a dot becomes a root, e.g. Pages, and Pages.Users becomes its
                // child; the parent must be created first, or this lookup throws.
                defined[name] = cut < 0
                    ? context.CreatePermission(name)
                    : defined[name.Substring(0, cut)].CreateChildPermission(name);
            }
        }
    }
}
