/*
 * Loads plug-ins with MEF. The constructor builds a catalog of the assemblies in the given folder
 * and composes this object against it. This fills PluggedInClasses through ImportMany with every
 * export of type T found there. Dispose drops the list, after which PluggedInClasses is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Xml.Schema;

namespace AltaRo.Common
{
    public sealed class PlugInProvider<T> : IDisposable
    {
        private List<T> _pluggedInClasses;

        [ImportMany]
        public List<T> PluggedInClasses
        {
            get { return _pluggedInClasses; }
            set { _pluggedInClasses = value; }
        }

        private void LoadTestLibrary(string plugInPath)
        {
            DirectoryCatalog dire = new DirectoryCatalog(plugInPath);
            var container = new CompositionContainer(dire);
            CompositionBatch batch = new CompositionBatch();
            // Adding this instance as a part is what lets the container satisfy its ImportMany
            // property.
            batch.AddPart(this);
            container.Compose(batch);
        }

        public PlugInProvider(string plugInPath)
        {
            LoadTestLibrary(plugInPath);
        }


        /// <summary>
        /// Dispose all objects
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(_pluggedInClasses);
            _pluggedInClasses = null;
        }
    }
}
