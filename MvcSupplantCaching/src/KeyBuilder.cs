using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Routing;

namespace MvcSupplantCaching
{
    /// <summary>
    /// Builds lower case output cache keys: a prefix, then the controller, the action and each
    /// route value as name=value, each ended by '/'. The ending '/' keeps the key of an action
    /// from starting the key of another whose name merely starts the same.
    /// </summary>
    public class KeyBuilder
    {
        #region Privates - Constants

        private const string KeyPrefix = "mvcsupplantcaching/";
        private const string Separator = "/";

        #endregion

        #region Public methods

        public string BuildKey(string controllerName)
        {
            return KeyPrefix + controllerName.ToLowerInvariant() + Separator;
        }

        public string BuildKey(string controllerName, string actionName)
        {
            return BuildKey(controllerName) + actionName.ToLowerInvariant() + Separator;
        }

        /// <summary>
        /// Route values are ordered by name, so the same values give the same key whatever order
        /// they were added in.
        /// </summary>
        public string BuildKey(string controllerName, string actionName, RouteValueDictionary routeValues)
        {
            var key = new StringBuilder(BuildKey(controllerName, actionName));
            if (routeValues != null)
            {
                foreach (var routeValue in routeValues.OrderBy(rv => rv.Key, StringComparer.OrdinalIgnoreCase))
                {
                    key.Append(BuildKeyPart(routeValue)).Append(Separator);
                }
            }

            return key.ToString();
        }

        /// <summary>
        /// Whether the key was built for the controller and action and holds each of the route
        /// values; with no route values, any key of the controller and action.
        /// </summary>
        public bool IsKeyFor(string key, string controllerName, string actionName, RouteValueDictionary routeValues)
        {
            var actionKey = BuildKey(controllerName, actionName);
            if (!key.StartsWith(actionKey, StringComparison.Ordinal))
            {
                return false;
            }

            // From the separator that ends the action, so that each route value is matched whole.
            var routeValuesPart = key.Substring(actionKey.Length - Separator.Length);
            return routeValues == null || routeValues.All(rv => routeValuesPart.Contains(Separator + BuildKeyPart(rv) + Separator));
        }

        #endregion

        #region Private methods

        private static string BuildKeyPart(KeyValuePair<string, object> routeValue)
        {
            return (routeValue.Key + "=" + routeValue.Value).ToLowerInvariant();
        }

        #endregion
    }
}
