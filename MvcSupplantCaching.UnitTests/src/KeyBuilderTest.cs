/*
 * Checks the strings KeyBuilder makes from a controller name, an action name and route values. The
 * lower-case checks against mixed-case input expect names and route pairs to be lower-cased in the
 * key.
 */
using System;
using System.Web.Routing;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Moq;

namespace MvcSupplantCaching.UnitTests
{
	[TestClass]
	public class KeyBuilderTest : BaseTest
	{
		private KeyBuilder _keyBuilder;

		[TestInitialize]
		public void Initialize()
		{
			_keyBuilder = new KeyBuilder();
		}

		[TestMethod]
		public void BuildControllerKeyTest()
		{
			string retStr = _keyBuilder.BuildKey("Test");
			Assert.IsNotNull(retStr);
			Assert.AreNotEqual(string.Empty, retStr);
			// The check uses Contains rather than equality, so only the presence of the name is
			// fixed, not the key's format.
			Assert.IsTrue(retStr.Contains("test"));
		}

		[TestMethod]
		public void BuildControllerActionKeyTest()
		{
			string retStr = _keyBuilder.BuildKey("Test", "Index");
			Assert.IsNotNull(retStr);
			Assert.AreNotEqual(string.Empty, retStr);
			Assert.IsTrue(retStr.Contains("test") && retStr.Contains("index"));
		}

		[TestMethod]
		public void BuildFullKeyTest()
		{
			RouteValueDictionary dictionary = new RouteValueDictionary { { "testKey", "testVal" } };
			string retStr = _keyBuilder.BuildKey("Test", "Index", dictionary);
			Assert.IsNotNull(retStr);
			Assert.AreNotEqual(string.Empty, retStr);
			// The route pair {testKey, testVal} is expected in the key as the lower-case text
			// testkey=testval.
			Assert.IsTrue(retStr.Contains("test") && retStr.Contains("index") && retStr.Contains("testkey=testval"));
		}
	}
}
