using StandardUnits;

namespace AltaRo.Framework
{
    /// <summary>
    /// Provides the Details of Test Readily Available
    /// </summary>
    public class TestInfo : ITestInfo
    {
        /// <summary>
        /// Gets the Test Name
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }
        /// <summary>
        /// Gets the Test Description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; private set; }
        /// <summary>
        /// Gets the supported Gauge Type
        /// </summary>
        /// <value>The gauge type.</value>
        public EQuantity PrimarySource { get; private set; }
        /// <summary>
        /// Gets the supported Dependencies
        /// </summary>
        /// <value>The dependencies.</value>
        public EQuantity[] Dependencies { get; private set; }

        /// <summary>
        /// Pack-URI of the icon; empty when the shorter constructor is used.
        /// </summary>
        public string ResourceIcon { get; private set; }

        /// <summary>
        /// Builds a test with no icon; the dependencies default to an empty array when none are
        /// given.
        /// </summary>
        public TestInfo(string name, string desc, EQuantity primarySource, params EQuantity[] dependencies)
            : this(name, desc, primarySource, string.Empty, dependencies)
        {

        }

        /// <summary>
        /// The third argument becomes PrimarySource despite its parameter name.
        /// </summary>
        public TestInfo(string name, string desc, EQuantity supportedTypes, string resourceIcon, params EQuantity[] dependencies)
        {
            Name = name;
            Description = desc;
            PrimarySource = supportedTypes;
            Dependencies = dependencies;
            ResourceIcon = resourceIcon;
        }
    }
}
