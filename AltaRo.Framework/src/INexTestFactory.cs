/*
 * Contracts for a test factory. It lists supported tests as ITestInfo and builds a Test or its
 * ITestUI from either a type name or an ITestInfo. ITestUI exposes the groups of setup controls.
 */
using AltaRo.Framework;
using AltaRo.Framework.Model;
using AltaRo.Framework.Views;

namespace AltaRo.Framework
{
	public interface INexTestFactory
	{
		ITestInfo[] SupportedTests { get; }

		Test GetTest(string testTypeName);
		Test GetTest(ITestInfo testInfo);

		ITestUI GetTestUI(string testTypeName);
		ITestUI GetTestUI(ITestInfo testInfo);
    }

	public interface ITestInfo
	{
		string Name { get; }
		string Description { get; }
		StandardUnits.EQuantity PrimarySource { get;  }
		StandardUnits.EQuantity[] Dependencies { get;  }
		string ResourceIcon { get; }
	}

	public interface ITestUI
	{
        HeaderedGroupUserControl[] SetupControls { get; }
	}
}
