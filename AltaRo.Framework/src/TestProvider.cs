/*
 * Holds the list of test factories in a lazily created singleton and routes requests to them. Each
 * lookup takes the first factory whose SupportedTests contains the given ITestInfo and delegates
 * to it. Construction registers only DradeLixFactory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AltaRo.Common;
using AltaRo.Framework.Model;
using AltaRo.Framework.Views;
using NLog;
using System.Threading.Tasks;

namespace AltaRo.Framework
{
    /// <summary>
    /// Provides The Test to the Framework.
    /// </summary>
    public class TestProvider
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private List<INexTestFactory> _testFactories;
        private static object _objectSync = new object();
        private static TestProvider _testProvider;

        public static TestProvider Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance exists,
                // and the inner check stops two threads that both passed the outer one from each
                // constructing it.
                if (_testProvider == null)
                {
                    lock (_objectSync)
                    {
                        if (_testProvider == null)
                        {
                            _testProvider = new TestProvider();
                        }
                    }

                }
                return _testProvider;
            }
        }

        private TestProvider()
        {
            /* Load the DradeLixFactory */
            _testFactories = new List<INexTestFactory>();
            // The only factory registered, so AvailableTests lists exactly its five tests.
            _testFactories.Add(new DradeLixFactory());
        }

        #region Unused

        private void ImportTestAssemblies()
        {
            try
            {
                Task.Run(() =>
                {
                    _logger.Trace("Looking for Test Types:{0}", AppDomain.CurrentDomain.BaseDirectory);
                    PlugInProvider<INexTestFactory> prov = new PlugInProvider<INexTestFactory>(AppDomain.CurrentDomain.BaseDirectory);
                    var testfactories = prov.PluggedInClasses.ToArray();
                    if (testfactories.Any())
                    {
                        _testFactories.AddRange(testfactories);
                    }
                });

            }
            catch (Exception e)
            {
                _logger.Error("ImportTestAssemblies: ", e);
            }
        }
        #endregion

        /// <summary>
        /// Gets the test instance for the TestInfo provided
        /// </summary>
        /// <param name="testInfo">The test info.</param>
        /// <returns>Test</returns>
        public Test GetTestInstance(ITestInfo testInfo, GeneralSettings settings)
        {
            // Contains uses default equality, so testInfo must be the same instance that
            // AvailableTests returned. A new TestInfo with the same name finds no factory, and
            // null is returned.
            var fac = _testFactories.Find(p => p.SupportedTests.Contains(testInfo));
            if (fac != null)
            {
                var t = fac.GetTest(testInfo);
                // The settings are attached after the factory builds the test, so every test from
                // this provider carries the caller's settings.
                t.Settings = settings;

                return t;
            }
            return null;
        }

        public ITestUI GetTestUI(ITestInfo testInfo)
        {
            ITestUI ui = null;
            var fac = _testFactories.Find(p => p.SupportedTests.Contains(testInfo));
            if (fac != null)
                ui = fac.GetTestUI(testInfo);
            return ui;
        }

        /// <summary>
        /// Gets the available tests.
        /// </summary>
        /// <value>The available tests.</value>
        public ITestInfo[] AvailableTests
        {
            get
            {
                // Builds a new array on each read, with factories in registration order and each
                // factory's tests in its own order.
                return _testFactories.SelectMany(p => p.SupportedTests).ToArray();
            }
        }
    }
}
