/*
 * Request and response types for an update service reached through ServiceStack. ProductUpdate
 * asks for updates to a product from its current and hardware versions, and NewProductUpdate
 * submits a new release. Each request names its response type through IReturn, and its Route
 * attribute gives the path a client sends it to. Responses echo the request and carry a
 * ResponseStatus for error details.
 */
using System;
using System.Collections.Generic;
using GarvoNia.Versioning;
using ServiceStack;

namespace GarvoNia.Updates.Objects
{
    [Route("/json/syncreply/ProductUpdate", "GET")]
    public class ProductUpdate:IReturn<ProductUpdateResponse>
    {
        public virtual SimpleVersion CurrentVersion { get; set; }
        public virtual bool NewestVersionOnly { get; set; } = false;
        public virtual string Product { get; set; }
        public virtual SimpleVersion ProductHardwareVersion { get; set; }
    }


    public class ProductUpdateDetail
    {
        /// <summary>
        /// The build number is optional, while major, minor and patch are always present.
        /// </summary>
        public virtual int? BuildNumber { get; set; }
        public virtual int MajorVersion { get; set; }
        public virtual int MinorVersion { get; set; }
        public virtual string PackageHash { get; set; }
        public virtual Uri PackageUri { get; set; }
        public virtual int PatchVersion { get; set; }
        public virtual string Product { get; set; }
        public virtual DateTime ReleaseDate { get; set; }
        public virtual string ReleaseName { get; set; }
        public virtual string ReleaseNote { get; set; }
    }


    public class ProductUpdateResponse
    {
        public ProductUpdateResponse()
        {
            // Starts with an empty list, so a freshly built response holds zero updates rather
            // than null.
            ProductUpdates = new List<ProductUpdateDetail>();
        }
        public virtual ProductUpdate ProductUpdate { get; set; }
        public virtual List<ProductUpdateDetail> ProductUpdates { get; set; }
        public virtual ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// No verb is given, so unlike ProductUpdate's GET route this one is not limited to a single
    /// HTTP method.
    /// </summary>
    [Route("/newproductupdate")]
    public class NewProductUpdate:IReturn<NewProductUpdateResponse>
    {       
        public virtual DateTime DiscontinueDate { get; set; }
        public virtual string Product { get; set; }
        public virtual DateTime ReleaseDate { get; set; }
        public virtual string ReleaseName { get; set; }
        public virtual string ReleaseNote { get; set; }
        public virtual string ServiceKey { get; set; }
        public virtual string UpdateFileHash { get; set; }
        public virtual SimpleVersion Version { get; set; }
        public virtual string ExternalFileUrl { get; set; } = null;
    }



    public class NewProductUpdateResponse
    {
        public virtual NewProductUpdate NewProductUpdate { get; set; }
        public virtual ResponseStatus ResponseStatus { get; set; }
    }
}
