/*
 * Checks KeyGenerator, built over a KeyBuilder, against mocked controller contexts from BaseTest.
 * Each test fills route data and CacheSettings, generates a key and checks which parts appear in
 * it. Route data gives the controller and action, and VaryByParam adds parameter names and values
 * read from the request. VaryByCustom adds its name together with the value the mocked application
 * returns. The last test checks that the key reached through an action-executing context and the
 * output-cache attribute matches the key made from a controller context.
 */
using System;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;

namespace MvcSupplantCaching.UnitTests
{
    [TestClass]
    public class KeyGeneratorTest : BaseTest
    {
        /// <summary>
        /// All values are lower-case, so the Contains checks below hold whether or not the
        /// generator lower-cases them.
        /// </summary>
        private const string VaryByCustom = "custom";
        private const string VaryByCustomValue = "vary-by-value";
        private const string VaryByParam = "page";
        private const string ControllerName = "test";
        private const string ActionName = "index";
        private const string TestKey = "testkey";
        private const string TestValue = "testval";

        private KeyGenerator _generator;

        [TestInitialize]
        public void Initialize()
        {
            _generator = new KeyGenerator(new KeyBuilder());
        }

        [TestMethod]
        public void GenerateKeyControllerTest()
        {
            var settings = new CacheSettings
            {
                Duration = 300,
            };

            var routeData = new RouteData();
            routeData.Values.Add("Controller", ControllerName);
            var controllerContext = GetMockControllerContext(null, routeData).Object;

            string retStr = _generator.GenerateKey(controllerContext, settings);
            // With a controller but no action in the route data, the expected key is null, not
            // empty.
            Assert.IsNull(retStr);
        }

        [TestMethod]
        public void GenerateKeyControllerActionTest()
        {
            var settings = new CacheSettings
            {
                Duration = 300,
            };

            var routeData = new RouteData();
            routeData.Values.Add("Controller", ControllerName);
            routeData.Values.Add("Action", ActionName);
            var controllerContext = GetMockControllerContext(null, routeData).Object;

            string retStr = _generator.GenerateKey(controllerContext, settings);
            Assert.IsNotNull(retStr);
            Assert.AreNotEqual(string.Empty, retStr);
            Assert.IsTrue(retStr.Contains(ControllerName));
            Assert.IsTrue(retStr.Contains(ActionName));
        }

        [TestMethod]
        public void GenerateKeyVaryByParamTest()
        {
            var settings = new CacheSettings
            {
                Duration = 300,
                VaryByParam = VaryByParam
            };

            var routeData = new RouteData();
            routeData.Values.Add("Controller", ControllerName);
            routeData.Values.Add("Action", ActionName);
            // No custom string is passed, so no application mock is attached to the context.
            var controllerContext = GetMockControllerContext(null, routeData).Object;

            string retStr = _generator.GenerateKey(controllerContext, settings);
            Assert.IsNotNull(retStr);
            Assert.AreNotEqual(string.Empty, retStr);
            Assert.IsTrue(retStr.Contains(ControllerName));
            Assert.IsTrue(retStr.Contains(ActionName));
            // Only the name "page" is checked; no page value is set in the request here.
            Assert.IsTrue(retStr.Contains(VaryByParam));
        }

        [TestMethod]
        public void GenerateKeyVaryByParamValuesTest()
        {
            var settings = new CacheSettings
            {
                Duration = 300,
                VaryByParam = "page;sort"
            };

            var routeData = new RouteData();
            routeData.Values.Add("Controller", ControllerName);
            routeData.Values.Add("Action", ActionName);
            // These write into the shared collections set up in BaseTest's constructor, so the
            // controller context made next reads them.
            HttpRequest.Object.QueryString["page"] = "2";
            HttpRequest.Object.Form["sort"] = "name";
            var controllerContext = GetMockControllerContext(null, routeData).Object;

            // Each name takes its value from the query string or, failing that, the form.
            string retStr = _generator.GenerateKey(controllerContext, settings);
            // With VaryByParam "page;sort", page=2 and sort=name are expected as name=value pairs,
            // one for each name split on the semicolon.
            Assert.IsTrue(retStr.Contains("page=2"));
            Assert.IsTrue(retStr.Contains("sort=name"));
        }

        [TestMethod]
        public void GenerateKeyVaryByCustomTest()
        {
            var settings = new CacheSettings
            {
                Duration = 300,
                VaryByCustom = VaryByCustom,
                VaryByParam = VaryByParam
            };

            var routeData = new RouteData();
            routeData.Values.Add("Controller", ControllerName);
            routeData.Values.Add("Action", ActionName);
            // Passing VaryByCustomValue attaches a mocked application that returns it for any
            // custom name.
            var controllerContext = GetMockControllerContext(VaryByCustomValue, routeData).Object;

            string retStr = _generator.GenerateKey(controllerContext, settings);
            Assert.IsNotNull(retStr);
            Assert.AreNotEqual(string.Empty, retStr);
            Assert.IsTrue(retStr.Contains(ControllerName));
            Assert.IsTrue(retStr.Contains(ActionName));
            Assert.IsTrue(retStr.Contains(VaryByParam));
            Assert.IsTrue(retStr.Contains(VaryByCustom));
            // Both the custom name and the value the application returned must appear.
            Assert.IsTrue(retStr.Contains(VaryByCustomValue));
        }

        [TestMethod]
        public void GenerateKeyRouteValuesTest()
        {
            var settings = new CacheSettings
            {
                Duration = 300,
                VaryByCustom = VaryByCustom,
                VaryByParam = VaryByParam
            };

            var routeData = new RouteData();
            routeData.Values.Add("Controller", ControllerName);
            routeData.Values.Add("Action", ActionName);
            // This extra route value goes beyond controller and action, and is expected in the key
            // as both name and value.
            routeData.Values.Add(TestKey, TestValue);
            var controllerContext = GetMockControllerContext(VaryByCustomValue, routeData).Object;

            string retStr = _generator.GenerateKey(controllerContext, settings);
            Assert.IsNotNull(retStr);
            Assert.AreNotEqual(string.Empty, retStr);
            Assert.IsTrue(retStr.Contains(ControllerName));
            Assert.IsTrue(retStr.Contains(ActionName));
            Assert.IsTrue(retStr.Contains(VaryByParam));
            Assert.IsTrue(retStr.Contains(VaryByCustom));
            Assert.IsTrue(retStr.Contains(VaryByCustomValue));
            Assert.IsTrue(retStr.Contains(TestKey));
            Assert.IsTrue(retStr.Contains(TestValue));
        }

        [TestMethod]
        public void GenerateCacheKeyFromControllerTest()
        {
            var settings = new CacheSettings
            {
                Duration = 300,
                VaryByCustom = VaryByCustom,
                VaryByParam = VaryByParam
            };

            var routeData = new RouteData();
            routeData.Values.Add("Controller", ControllerName);
            routeData.Values.Add("Action", ActionName);
            routeData.Values.Add(TestKey, TestValue);

            var controllerContext = GetMockControllerContext(VaryByCustomValue, routeData);
            
            //get key
            string retStr1 = _generator.GenerateKey(controllerContext.Object, settings);

            //get cache key via action context
            var mockSupplantCacheAttribute = new Mock<ISupplantOutputCacheAttribute>();
            // The attribute mock returns the same settings object as the direct call, so both keys
            // start from equal settings.
            mockSupplantCacheAttribute.Setup(s => s.CacheSettings).Returns(settings);
            // This context is made over the same route data and the same HttpContext mock, so both
            // paths see identical request data.
            var actionExecutingContext = GetMockActionExecutingContext(VaryByCustomValue, routeData);

            // Makes the action descriptor report the mocked attribute when asked for
            // ISupplantOutputCacheAttribute, with inherited attributes included.
            actionExecutingContext.Setup(ctx => ctx.ActionDescriptor.GetCustomAttributes(typeof(ISupplantOutputCacheAttribute), true)).Returns(new object[] { mockSupplantCacheAttribute.Object });
            // The attribute's key for this context is computed at call time by a new KeyGenerator
            // on the action context with the attribute's own settings. The comparison therefore
            // tests that both context types yield the same key.
            mockSupplantCacheAttribute.Setup(s => s.GetCacheKeyForController(actionExecutingContext.Object)).Returns(() => new KeyGenerator(new KeyBuilder()).GenerateKey(actionExecutingContext.Object, mockSupplantCacheAttribute.Object.CacheSettings));

            // GetOutputCacheKey is expected to reach the attribute through the descriptor and
            // return its key.
            var retStr2 = actionExecutingContext.Object.GetOutputCacheKey();
            Assert.AreEqual(retStr1, retStr2);
        }
    }
}
