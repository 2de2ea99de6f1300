using AltaRo.Framework.Views;


namespace AltaRo.Framework
{
    /// <summary>
    /// Describes the user controls associated with a test
    /// </summary>
    public class TestUI : ITestUI
    {
        /// <summary>
        /// Holds the array passed to the constructor, in the given order.
        /// </summary>
        public HeaderedGroupUserControl[] SetupControls { get; private set; }

        public TestUI(params HeaderedGroupUserControl[] testUI)
        {
            SetupControls = testUI;
        }
    }
}
