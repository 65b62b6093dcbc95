using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace MvcSupplantCaching
{
    /// <summary>
    /// Generates the output cache key of a request from its route data and cache settings.
    /// </summary>
    public class KeyGenerator
    {
        #region Privates - Dependents

        private readonly KeyBuilder _keyBuilder;

        #endregion

        #region Constructors

        public KeyGenerator(KeyBuilder keyBuilder)
        {
            _keyBuilder = keyBuilder;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The key of the controller, the action and the other route values, plus each
        /// VaryByParam name with its query string or form value and the VaryByCustom name with
        /// the application's string for it; null where the route data lacks the controller or
        /// the action.
        /// </summary>
        public string GenerateKey(ControllerContext context, CacheSettings settings)
        {
            object controllerName;
            object actionName;
            var routeValues = new RouteValueDictionary(context.RouteData.Values);
            if (!routeValues.TryGetValue("controller", out controllerName) || !routeValues.TryGetValue("action", out actionName))
            {
                return null;
            }

            routeValues.Remove("controller");
            routeValues.Remove("action");

            if (!string.IsNullOrEmpty(settings.VaryByParam))
            {
                var request = context.HttpContext.Request;
                foreach (var name in settings.VaryByParam.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var paramName = name.Trim();
                    routeValues[paramName] = request.QueryString[paramName] ?? request.Form[paramName];
                }
            }

            if (!string.IsNullOrEmpty(settings.VaryByCustom))
            {
                routeValues[settings.VaryByCustom] = context.HttpContext.ApplicationInstance.GetVaryByCustomString(HttpContext.Current, settings.VaryByCustom);
            }

            return _keyBuilder.BuildKey(controllerName.ToString(), actionName.ToString(), routeValues);
        }

        #endregion
    }
}
