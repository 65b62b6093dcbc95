/*
 * Builds a mocked ASP.NET request environment for the tests that derive from it. The constructor
 * wires request, response, session and server mocks into one HttpContextBase mock, and the two
 * factory methods wrap that same context in a mocked MVC controller context or action-executing
 * context. Every factory call reuses the one HttpContext mock, so a setup made by one call, such
 * as the application instance, stays in place for later calls in the same test.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Moq;
using Moq.Language.Flow;

namespace MvcSupplantCaching.UnitTests
{
	public class BaseTest
	{
		public Mock<HttpContextBase> HttpContext;
		public Mock<HttpRequestBase> HttpRequest;
		public Mock<HttpResponseBase> HttpResponse;
		public Mock<HttpSessionStateBase> HttpSessionState;
		public Mock<HttpServerUtilityBase> HttpServerUtility;

		/// <summary>
		/// Returned as Response.Output through the context mock, so text written there can be read
		/// back from this writer.
		/// </summary>
		public StringWriter OutputWriter;

		public BaseTest()
		{
			HttpContext = new Mock<HttpContextBase>();
			HttpRequest = new Mock<HttpRequestBase>();
			HttpResponse = new Mock<HttpResponseBase>();
			HttpSessionState = new Mock<HttpSessionStateBase>();
			HttpServerUtility = new Mock<HttpServerUtilityBase>();
			OutputWriter = new StringWriter();

			// These are real collections rather than mocks, and each read returns the same
			// instance. A test can add values through HttpRequest.Object.QueryString or Form, and
			// the code under test sees them.
			var form = new NameValueCollection();
			var queryString = new NameValueCollection();
			HttpRequest.Setup(r => r.Form).Returns(form);
			HttpRequest.Setup(r => r.QueryString).Returns(queryString);

			HttpContext.Setup(ctx => ctx.Request).Returns(HttpRequest.Object);
			HttpContext.Setup(ctx => ctx.Response).Returns(HttpResponse.Object);
			HttpContext.Setup(ctx => ctx.Session).Returns(HttpSessionState.Object);
			HttpContext.Setup(ctx => ctx.Server).Returns(HttpServerUtility.Object);
			HttpContext.Setup(ctx => ctx.Response.Output).Returns(OutputWriter);
		}

		public Mock<ControllerContext>GetMockControllerContext(string varyByCustomString, RouteData routeData)
		{
			var mockControllerContext = new Mock<ControllerContext>();
			// Only a non-empty string attaches an application mock. With null or empty,
			// ApplicationInstance keeps whatever setup an earlier call made, or has none.
			if (!string.IsNullOrEmpty(varyByCustomString))
			{
				var mockHttpApplication = new Mock<HttpApplication>();
				// Answers every GetVaryByCustomString call with the given string, whatever context
				// or custom name is passed.
				mockHttpApplication.Setup(a => a.GetVaryByCustomString(It.IsAny<HttpContext>(), It.IsAny<string>())).Returns<HttpContext, string>((ctx, str) => varyByCustomString);
				HttpContext.Setup(c => c.ApplicationInstance).Returns(mockHttpApplication.Object);
			}

			mockControllerContext.Setup(c => c.RouteData).Returns(routeData);
			mockControllerContext.Setup(c => c.HttpContext).Returns(HttpContext.Object);
			mockControllerContext.Setup(s => s.IsChildAction).Returns(false);

			return mockControllerContext;
		}

		/// <summary>
		/// Same setup as GetMockControllerContext, applied to an ActionExecutingContext mock.
		/// </summary>
		public Mock<ActionExecutingContext> GetMockActionExecutingContext(string varyByCustomString, RouteData routeData)
		{
			var mockActionExecutingContext = new Mock<ActionExecutingContext>();
			if (!string.IsNullOrEmpty(varyByCustomString))
			{
				var mockHttpApplication = new Mock<HttpApplication>();
				mockHttpApplication.Setup(a => a.GetVaryByCustomString(It.IsAny<HttpContext>(), It.IsAny<string>())).Returns<HttpContext, string>((ctx, str) => varyByCustomString);
				HttpContext.Setup(c => c.ApplicationInstance).Returns(mockHttpApplication.Object);
			}

			mockActionExecutingContext.Setup(c => c.RouteData).Returns(routeData);
			mockActionExecutingContext.Setup(c => c.HttpContext).Returns(HttpContext.Object);
			mockActionExecutingContext.Setup(s => s.IsChildAction).Returns(false);

			return mockActionExecutingContext;
		}
	}
}
