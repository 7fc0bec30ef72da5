/*
 * Attached properties let markup tag any UIElement with a permission, a minimum role and a usage
 * mask. Setting Acl or Role records the element by weak reference, and applies the rules at once
 * if the managers are in place. After InitializeAcl, every manager event re-runs the check over
 * all recorded elements. The outcome is the AND of the permission check and the role comparison,
 * and it is written to Visibility, IsEnabled or both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telvevan.Core;
using Telvevan.Core.Acl;
using Telvevan.FibroViewLite.Client;

namespace Telvevan.FibroViewLite.Desktop.Behaviors
{
    /// <summary>
    /// Shows, hides or enables elements by combining a permission check with a minimum user role.
    /// An element joins the static list when its Acl or Role value changes, and is dropped once it has been collected.
    /// </summary>
    public class UIElementAcl
    {
        #region Private variables

        /// <summary>
        /// Weak references let listed elements still be collected, and RefreshAcl drops the entries
        /// whose targets are gone. The list is static, so one set of rules covers the whole
        /// application.
        /// </summary>
        private static IList<WeakReference<UIElement>> _managedUiElements = new List<WeakReference<UIElement>>();
        /// <summary>
        /// Set only by InitializeAcl; until then, Acl or Role changes record elements but apply
        /// nothing.
        /// </summary>
        private static IAclManager _aclManager;
        private static IUserManager _userManager;

        #endregion Private variables

        #region Attached properties

        #region Acl

        public static readonly DependencyProperty AclProperty =
            DependencyProperty.RegisterAttached("Acl", typeof(AclEnum), typeof(UIElement),
                new PropertyMetadata(default(AclEnum), OnAclChanged));

        /// <summary>
        /// Rules are applied when one of these two events fires. Registering an element applies
        /// them once the managers are set. A second call subscribes the handlers again.
        /// </summary>
        public static void InitializeAcl(IAclManager aclManager, IUserManager userManager)
        {
            // The ACL manager is stored and subscribed before userManager is checked, so a null
            // userManager throws with that half already in place.
            _aclManager = aclManager ?? throw new ArgumentNullException(nameof(aclManager));
            _aclManager.AclChanged += AclManager_AclChanged;

            _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            _userManager.StatusChagned += UserManager_StatusChagned;
        }

        public static AclEnum GetAcl(DependencyObject obj)
        {
            return (AclEnum) obj.GetValue(AclProperty);
        }

        public static void SetAcl(DependencyObject obj, AclEnum value)
        {
            obj.SetValue(AclProperty, value);
        }

        /// <summary>
        /// Usage has no change callback, so a new value is only read the next time Acl, Role or a
        /// manager event applies the rules.
        /// </summary>
        public static readonly DependencyProperty UsageProperty =
            DependencyProperty.RegisterAttached("Usage", typeof(AclUsage), typeof(UIElement),
                new PropertyMetadata(AclUsage.UseForAll));

        public static AclUsage GetUsage(DependencyObject obj)
        {
            return (AclUsage) obj.GetValue(UsageProperty);
        }

        public static void SetUsage(DependencyObject obj, AclUsage value)
        {
            obj.SetValue(UsageProperty, value);
        }

        #endregion Acl

        #region Role

        /// <summary>
        /// Compared with the current user's role using &gt;=, so the order of RoleEnum's underlying
        /// values decides which roles outrank which.
        /// </summary>
        public static readonly DependencyProperty RoleProperty =
            DependencyProperty.RegisterAttached("Role", typeof(RoleEnum), typeof(UIElement),
                new PropertyMetadata(default(RoleEnum), OnRoleChanged));

        public static RoleEnum GetRole(DependencyObject obj)
        {
            return (RoleEnum) obj.GetValue(RoleProperty);
        }

        public static void SetRole(DependencyObject obj, RoleEnum role)
        {
            obj.SetValue(RoleProperty, role);
        }

        #endregion Role

        #endregion Attached properties

        #region Event handlers

        private static void AclManager_AclChanged(object sender, AclChangedEventArgs args)
        {
            RefreshAcl();
        }

        private static void UserManager_StatusChagned(object sender, EventArgs e)
        {
            RefreshAcl();
        }

        private static void OnAclChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement)
            {
                var uiElement = d as UIElement;
                // Duplicates are checked by reference among live targets, which scans the whole
                // list on every change.
                if (uiElement != null && !_managedUiElements.Any(r => r.TryGetTarget(out var t) && t == uiElement))
                {
                    _managedUiElements.Add(new WeakReference<UIElement>(uiElement));
                }
                // Elements recorded before InitializeAcl stay untouched until AclChanged or
                // StatusChagned fires, because InitializeAcl itself does not refresh.
                if (uiElement != null && _aclManager != null)
                {
                    ApplyUiElementAcl(uiElement, GetAcl(uiElement), GetRole(uiElement), GetUsage(uiElement));
                }
            }
        }

        private static void OnRoleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement)
            {
                var uiElement = d as UIElement;
                if (uiElement != null && !_managedUiElements.Any(r => r.TryGetTarget(out var t) && t == uiElement))
                {
                    _managedUiElements.Add(new WeakReference<UIElement>(uiElement));
                }
                if (uiElement != null && _aclManager != null)
                {
                    ApplyUiElementAcl(uiElement, GetAcl(uiElement), GetRole(uiElement), GetUsage(uiElement));
                }
            }
        }

        #endregion Event handlers

        #region Auxiliary methods

        private static void RefreshAcl()
        {
            // ToList takes a snapshot, so dead references can be removed from the list inside the
            // loop without breaking the enumeration.
            foreach (var reference in _managedUiElements.ToList())
            {
                if (!reference.TryGetTarget(out var uiElement))
                {
                    _managedUiElements.Remove(reference);
                    continue;
                }
                // Invoke runs the update synchronously on the thread that owns the element,
                // whatever thread raised the event, so the loop waits for each element in turn.
                uiElement.Dispatcher.Invoke(() =>
                {
                    var acl = GetAcl(uiElement);
                    var role = GetRole(uiElement);
                    var aclUsage = GetUsage(uiElement);
                    ApplyUiElementAcl(uiElement, acl, role, aclUsage);
                });
            }
        }

        private static void ApplyUiElementAcl(UIElement uiElement, AclEnum acl, RoleEnum role, AclUsage aclUsage)
        {
            var canAccessByAcl = _aclManager.CanAccess(acl);
            var canAccessByRole = GetCurrentUserRole() >= role;
            var canAccess = canAccessByAcl && canAccessByRole;
            // If the mask has neither flag, the element is left as it is; if it has both,
            // visibility and enabled state change together.
            if (aclUsage.HasFlag(AclUsage.Visibility))
            {
                uiElement.Visibility = canAccess ? Visibility.Visible : Visibility.Collapsed;
            }
            if (aclUsage.HasFlag(AclUsage.Enabled))
            {
                uiElement.IsEnabled = canAccess;
            }
        }

        private static RoleEnum GetCurrentUserRole()
        {
            // With no user manager, no current user, or any status other than LoggedIn, the role
            // is RoleEnum.None.
            var currentUser = _userManager?.CurrentUser;
            if (currentUser?.Status == UserStatus.LoggedIn)
            {
                return RoleCodeToRoleEnum(currentUser.RoleCode);
            }
            return RoleEnum.None;
        }

        private static RoleEnum RoleCodeToRoleEnum(string roleCode)
        {
            // Matching is exact and case-sensitive, so "Administrator" or a null code falls to
            // default and yields None.
            switch (roleCode)
            {
                case "service":
                    return RoleEnum.Service;
                case "administrator":
                    return RoleEnum.Administrator;
                case "operator":
                    return RoleEnum.Operator;
                default:
                    return RoleEnum.None;
            }
        }
        #endregion Auxiliary methods
    }
}
