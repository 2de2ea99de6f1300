/*
 * Declares five built-in test kinds and turns a test description into the matching Test object.
 * TestProvider holds one instance and reaches it through SupportedTests. UI lookups are not
 * supported and throw.
 */
using System;
using System.Linq;
using AltaRo.Framework.Model;
using AltaRo.Framework.Views;
using StandardUnits;

namespace AltaRo.Framework
{
    /// <summary>
    /// Supporting all default implementation of DradeLix
    /// </summary>
    public class DradeLixFactory : INexTestFactory
    {
        public ITestInfo[] SupportedTests { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DradeLixFactory()
        {
            // These exact instances are what TestProvider matches against, since array Contains
            // uses default equality and TestInfo does not override Equals. Each entry lists its
            // own primary quantity as its single dependency.
            SupportedTests = new ITestInfo[]
                {
                    new TestInfo("Tension", "Provides Tension/Pull Test", EQuantity.Force, @"/DradeLix;component/Resources/Tension.png", EQuantity.Force),
                    new TestInfo("Compression", "Provides Compression/Push Test", EQuantity.Force, @"/DradeLix;component/Resources/Compression.png", EQuantity.Force),
                    new TestInfo("Peel", "Provides Peeling Test", EQuantity.Force, @"/DradeLix;component/Resources/Peel.png", EQuantity.Force),
                    new TestInfo("Friction","Provides push or pull Friction Test", EQuantity.Force, @"/DradeLix;component/Resources/Friction.png",EQuantity.Force),
                    new TestInfo("Torque", "Provides Clockwise or Counter Clockwise Torque Test", EQuantity.Torque, @"/DradeLix;component/Resources/Torque.png",EQuantity.Torque)
                };



        }

        public Test GetTest(string testTypeName)
        {
            // An unknown name makes FirstOrDefault return null. The overload below then reads
            // null.Name and throws NullReferenceException.
            return GetTest(SupportedTests.FirstOrDefault(p => p.Name == testTypeName));
        }

        public Test GetTest(ITestInfo testInfo)
        {
            Test test = null;
            // Only the name picks the type: Tension gets a Negative direction and Compression a
            // Positive one. "Cycle" has no SupportedTests entry, so it is reached only through an
            // ITestInfo built elsewhere. Any other name returns null.
            switch (testInfo.Name)
            {

                case "Tension":
                    test = new Test(testInfo, Enums.EDirection.Negative);
                    break;
                case "Compression":
                    test = new Test(testInfo, Enums.EDirection.Positive);
                    break;
                case "Peel":
                    test = new PeelTest(testInfo);
                    break;
                case "Friction":
                    test = new FrictionTest(testInfo);
                    break;
                case "Torque":
                    test = new TorqueTest(testInfo);
                    break;
                case "Cycle":
                    test = new CycleTest(testInfo);
                    break;
            }
            return test;
        }

        public ITestUI GetTestUI(string testTypeName)
        {
            // Throws for every name, so this factory supplies no test UI.
            throw new NotSupportedException();
        }

        public ITestUI GetTestUI(ITestInfo testInfo)
        {
            // Forwards to the string overload, so it also always throws.
            return GetTestUI(testInfo.Name);
        }
    }
}
